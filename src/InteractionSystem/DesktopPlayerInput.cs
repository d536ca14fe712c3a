using UnityEngine;
using VRTK;

namespace InteractionSystem
{
    /// <summary>
    /// The desktop player's input, on the desktop setup's player object: the move keys walk the
    /// player along its camera's horizontal facing, the mouse turns it, and the alias keys press
    /// the right controller's buttons. The hands are kept in front of the camera.
    /// </summary>
    public class DesktopPlayerInput : MonoBehaviour
    {
        [Header("Mouse")]
        public KeyCode toggleMouseLock = KeyCode.Escape;

        [Header("Movement")]
        public KeyCode moveForward = KeyCode.W;
        public KeyCode moveLeft = KeyCode.A;
        public KeyCode moveBackward = KeyCode.S;
        public KeyCode moveRight = KeyCode.D;
        public KeyCode sprint = KeyCode.LeftShift;

        [Header("Controller Buttons")]
        public KeyCode touchpadAlias = KeyCode.Q;
        public KeyCode gripAlias = KeyCode.Mouse1;
        public KeyCode triggerAlias = KeyCode.Mouse0;
        public KeyCode buttonOneAlias = KeyCode.E;
        public KeyCode buttonTwoAlias = KeyCode.R;

        [Header("Player Movement Multipliers")]
        public float playerMoveMultiplier = 5f;
        public float playerRotationMultiplier = 5f;
        public float playerSprintMultiplier = 2f;

        /// <summary>
        /// Hand offsets in camera space: right, up and forward.
        /// </summary>
        protected static readonly Vector3 leftHandOffset = new Vector3(-0.2f, -0.2f, 0.5f);
        protected static readonly Vector3 rightHandOffset = new Vector3(0.2f, -0.2f, 0.5f);

        protected Camera playerCamera;

        protected virtual void Update()
        {
            if (Input.GetKeyDown(toggleMouseLock))
            {
                bool locked = Cursor.lockState != CursorLockMode.Locked;
                Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
                Cursor.visible = !locked;
            }

            UpdateRotation();
            UpdatePosition();
            UpdateButtons();
            UpdateControllers();
        }

        protected virtual void UpdateRotation()
        {
            float turn = Input.GetAxis("Mouse X") * playerRotationMultiplier;
            if (turn != 0f)
            {
                transform.rotation = Quaternion.Euler(0f, turn, 0f) * transform.rotation;
            }
        }

        /// <summary>
        /// Walks along the camera's facing flattened onto the ground plane.
        /// </summary>
        protected virtual void UpdatePosition()
        {
            Transform facing = GetCamera() != null ? playerCamera.transform : transform;
            Vector3 forward = facing.forward;
            forward.y = 0f;
            forward = forward.normalized;
            Vector3 right = facing.right;
            right.y = 0f;
            right = right.normalized;

            Vector3 direction = Vector3.zero;
            if (Input.GetKey(moveForward)) direction += forward;
            if (Input.GetKey(moveBackward)) direction -= forward;
            if (Input.GetKey(moveRight)) direction += right;
            if (Input.GetKey(moveLeft)) direction -= right;

            if (direction != Vector3.zero)
            {
                float speed = playerMoveMultiplier * (Input.GetKey(sprint) ? playerSprintMultiplier : 1f);
                transform.position += direction.normalized * speed * Time.deltaTime;
            }
        }

        /// <summary>
        /// Holds the right controller's buttons down while their keys are held.
        /// </summary>
        protected virtual void UpdateButtons()
        {
            GameObject rightController = VRTK_DeviceFinder.GetControllerRightHand();
            VRTK_ControllerEvents events = rightController != null ? rightController.GetComponent<VRTK_ControllerEvents>() : null;
            if (events == null)
            {
                return;
            }

            events.touchpadPressed = Input.GetKey(touchpadAlias);
            events.gripPressed = Input.GetKey(gripAlias);
            events.triggerPressed = Input.GetKey(triggerAlias);
            events.buttonOnePressed = Input.GetKey(buttonOneAlias);
            events.buttonTwoPressed = Input.GetKey(buttonTwoAlias);
        }

        /// <summary>
        /// Puts both hands at their fixed offsets in front of the camera, facing where it looks.
        /// </summary>
        public virtual void UpdateControllers()
        {
            if (GetCamera() == null)
            {
                return;
            }

            PlaceHand(VRTK_DeviceFinder.DeviceTransform(VRTK_DeviceFinder.Devices.LeftController), leftHandOffset);
            PlaceHand(VRTK_DeviceFinder.DeviceTransform(VRTK_DeviceFinder.Devices.RightController), rightHandOffset);
        }

        protected virtual void PlaceHand(Transform hand, Vector3 offset)
        {
            if (hand != null)
            {
                hand.position = playerCamera.transform.TransformPoint(offset);
                hand.rotation = playerCamera.transform.rotation;
            }
        }

        protected virtual Camera GetCamera()
        {
            if (playerCamera == null)
            {
                playerCamera = GetComponentInChildren<Camera>(true);
            }
            return playerCamera;
        }
    }
}
