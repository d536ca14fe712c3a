/*
 * Gives the desktop player a zoom mode. Pressing the toggle key saves the input component's move,
 * rotation and sprint multipliers and swaps in the zoom values; pressing it again puts the saved
 * values back. Every frame while the input component is enabled, the camera eases toward its
 * resting local position, or that position pushed forward by a scroll-adjusted amount when zoomed.
 * Its field of view eases toward zoomFOV or the resting value in the same way. OnEnable must run
 * first, because it caches the input component, its camera, and the camera's resting position and
 * FOV that Update reads.
 */
using UnityEngine;

namespace InteractionSystem
{
    public class DesktopPlayerZoom : MonoBehaviour
    {
        public KeyCode toggleZoomKey = KeyCode.LeftControl;
        public bool zoomMode = false;
        public GameObject zoomIndicator;

        public float currentZoom = 0.25f;
        public float zoomMin = 0.25f;
        public float zoomMax = 0.5f;
        public float scrollStepSize = 0.1f;
        public float zoomTransitionSpeed = 5f;

        [Header("Player Movement Multipliers")]
        public float zoomMovementMultiplier = 1f;
        public float zoomRotationMultiplier = 1f;
        public float zoomSprintMultiplier = 1f;

        [Header("Camera Adjustments")]
        public float zoomFOV = 50f;

        protected DesktopPlayerInput inputSimulator;
        protected Camera simulatorCamera;
        protected Vector3 standardCameraPosition;
        protected float standardFOV;

        protected float savedMoveMultiplier;
        protected float savedRotationMultiplier;
        protected float savedSprintMultiplier;

        protected virtual void Awake()
        {
            // Registers with the SDK manager under its setup-change toggling, and OnDestroy
            // removes the registration.
            VRTK.VRTK_SDKManager.AttemptAddBehaviourToToggleOnLoadedSetupChange(this);
        }

        protected virtual void OnDestroy()
        {
            VRTK.VRTK_SDKManager.AttemptRemoveBehaviourToToggleOnLoadedSetupChange(this);
        }

        protected virtual void OnEnable()
        {
            // The position and FOV cached here become the targets the camera eases back to while
            // zoom is off. Passing true to GetComponentInChildren also finds a camera on an
            // inactive child.
            inputSimulator = GetComponent<DesktopPlayerInput>();
            if (inputSimulator != null)
            {
                simulatorCamera = inputSimulator.GetComponentInChildren<Camera>(true);
                standardCameraPosition = simulatorCamera.transform.localPosition;
                standardFOV = simulatorCamera.fieldOfView;
            }
        }

        protected virtual void Update()
        {
            // While the input component is disabled, toggling, easing and the indicator all pause.
            if (!inputSimulator.enabled)
            {
                return;
            }

            if (Input.GetKeyDown(toggleZoomKey))
            {
                zoomMode = !zoomMode;
                if (zoomMode)
                {
                    // Saved before they are overwritten, so that turning zoom off restores
                    // whatever values were active beforehand.
                    savedMoveMultiplier = inputSimulator.playerMoveMultiplier;
                    savedRotationMultiplier = inputSimulator.playerRotationMultiplier;
                    savedSprintMultiplier = inputSimulator.playerSprintMultiplier;

                    inputSimulator.playerMoveMultiplier = zoomMovementMultiplier;
                    inputSimulator.playerRotationMultiplier = zoomRotationMultiplier;
                    inputSimulator.playerSprintMultiplier = zoomSprintMultiplier;
                }
                else
                {
                    inputSimulator.playerMoveMultiplier = savedMoveMultiplier;
                    inputSimulator.playerRotationMultiplier = savedRotationMultiplier;
                    inputSimulator.playerSprintMultiplier = savedSprintMultiplier;

                    // Reset to -1 once restored. The next zoom-on overwrites them before they are
                    // read again.
                    savedMoveMultiplier = -1f;
                    savedRotationMultiplier = -1f;
                    savedSprintMultiplier = -1f;
                }
            }

            // Runs every frame, not only on a toggle, so the camera keeps easing back after zoom
            // is turned off.
            UpdateZoomPosition();
            UpdateFOV();

            if (zoomIndicator != null && zoomIndicator.activeSelf != zoomMode)
            {
                zoomIndicator.SetActive(zoomMode);
            }
        }

        protected virtual void UpdateZoomPosition()
        {
            Vector3 targetPosition = standardCameraPosition;
            if (zoomMode)
            {
                // Scroll changes the zoom only while zoomed. With a delta of 1 and a step of 0.1,
                // 0.25 becomes 0.35, and the result is clamped to the range 0.25 to 0.5.
                currentZoom += Input.mouseScrollDelta.y * scrollStepSize;
                currentZoom = Mathf.Clamp(currentZoom, zoomMin, zoomMax);

                targetPosition += new Vector3(0f, 0f, currentZoom);
            }
            // Moves at most zoomTransitionSpeed units per second, e.g. 5 × 0.016 s gives 0.08 per
            // frame.
            simulatorCamera.transform.localPosition = Vector3.MoveTowards(simulatorCamera.transform.localPosition, targetPosition, zoomTransitionSpeed * Time.deltaTime);

            inputSimulator.UpdateControllers();
        }

        protected virtual void UpdateFOV()
        {
            float destinationFOV = zoomMode ? zoomFOV : standardFOV;
            // The step here is not scaled by deltaTime, so the field of view moves up to
            // zoomTransitionSpeed degrees each frame. At a speed of 5, going from 60 to 50 takes
            // two frames.
            simulatorCamera.fieldOfView = Mathf.MoveTowards(simulatorCamera.fieldOfView, destinationFOV, zoomTransitionSpeed);
        }
    }
}
