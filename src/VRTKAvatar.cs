/*
 * Each frame, just before the headset camera renders, copies the positions, rotations and active
 * states of the tracked devices onto the assigned avatar objects. Device transforms are looked up
 * in OnEnable. The SDK manager toggles this behaviour when the loaded setup changes, so
 * re-enabling refreshes them. The pre-render hook is added in OnEnable and removed in OnDisable.
 * Without an SDK manager the object is deactivated in Awake.
 */
using UnityEngine;
using VRTK;

/*
Moves avatar objects so they follow the tracked headset, controllers and play area
*/
public class VRTKAvatar : MonoBehaviour
{

    [Header("Avatar Objects")]
    public GameObject playArea;
    public GameObject headset;
    public GameObject headsetCamera;
    public GameObject leftController;
    public GameObject rightController;

    [Header("VRTK Objects")]
    [SerializeField]
    protected Transform headsetTransform;
    [SerializeField]
    protected Transform headsetCameraTransform;
    [SerializeField]
    protected Transform leftHandTransform;
    [SerializeField]
    protected Transform rightHandTransform;
    [SerializeField]
    protected Transform playAreaTransform;

    protected virtual void Awake()
    {
        // With no SDK manager the device lookups would have nothing to query, so the whole object
        // is switched off instead.
        if (VRTK_SDKManager.instance == null)
        {
            gameObject.SetActive(false);
        }
        else
        {
            VRTK_SDKManager.instance.AddBehaviourToToggleOnLoadedSetupChange(this);
        }
    }

    protected virtual void OnDestroy()
    {
        if (VRTK_SDKManager.instance == null)
        {
            return;
        }
        VRTK_SDKManager.instance.RemoveBehaviourToToggleOnLoadedSetupChange(this);
    }

    protected virtual void OnEnable()
    {
        GetObjectTransforms();
        // Camera.onPreRender fires once per rendering camera, so OnCamPreRender must filter for
        // the headset camera itself.
        Camera.onPreRender += OnCamPreRender;
    }

    protected virtual void GetObjectTransforms()
    {
        // The device lookups are dereferenced directly, so a missing device at enable time throws
        // here.
        headsetTransform = VRTK_DeviceFinder.DeviceTransform(VRTK_DeviceFinder.Devices.Headset).gameObject.transform;

        //Handle the edge case where the simulator doesn't expose the range of motion through the headset transform.
        if (VRTK_SDKManager.GetLoadedSDKSetup().name == "VRSimulator")
        {
            headsetTransform = headsetTransform.parent;
        }

        headsetCameraTransform = VRTK_DeviceFinder.HeadsetCamera();
        leftHandTransform = VRTK_DeviceFinder.DeviceTransform(VRTK_DeviceFinder.Devices.LeftController).gameObject.transform;
        rightHandTransform = VRTK_DeviceFinder.DeviceTransform(VRTK_DeviceFinder.Devices.RightController).gameObject.transform;
        playAreaTransform = VRTK_DeviceFinder.PlayAreaTransform();
    }

    protected virtual void OnDisable()
    {
        Camera.onPreRender -= OnCamPreRender;
    }

    //Attached to onPreRender camera event so it's called as late as possible. Setting the camera position in LateUpdate can cause it to stutter since Unity may run the VRCamera script after other scripts (even with Script Execution Order set).
    protected virtual void OnCamPreRender(Camera cam)
    {
        // Other cameras also raise onPreRender; only the headset camera triggers Action, so the
        // avatar moves once per frame.
        if (cam.gameObject.transform == VRTK_SDK_Bridge.GetHeadsetCamera())
        {
            Action();
        }
    }

    private void Update()
    {
    }

    private void FixedUpdate()
    {
        
    }

    protected virtual void Action()
    {
        // The play area avatar takes its height and rotation from the play area but its X and Z
        // from the headset; a headset at (1, 1.7, 2) over a floor at y = 0 places it at (1, 0, 2).
        FollowTransform(playArea, true, headsetTransform, playAreaTransform, playAreaTransform);
        FollowTransform(headset, true, headsetTransform, headsetTransform, headsetTransform);
        FollowTransform(headsetCamera, true, headsetCameraTransform, headsetCameraTransform, headsetCameraTransform);
        FollowTransform(leftController, true, leftHandTransform, leftHandTransform, leftHandTransform);
        FollowTransform(rightController, true, rightHandTransform, rightHandTransform, rightHandTransform);
    }

    protected virtual void FollowTransform(GameObject avatarComponent, bool followActive, Transform followXZ, Transform followY, Transform followRotation)
    {
        if (avatarComponent != null)
        {
            // The active state is mirrored from followXZ, so hiding a tracked controller also
            // hides its avatar object.
            if (followActive && avatarComponent.activeInHierarchy != followXZ.gameObject.activeInHierarchy)
            {
                avatarComponent.SetActive(followXZ.gameObject.activeInHierarchy);
            }

            // followXZ and followY are both dereferenced and must not be null; only followRotation
            // is optional.
            Vector3 position = new Vector3(followXZ.position.x, followY.position.y, followXZ.position.z);
            avatarComponent.transform.position = position;
            if (followRotation != null)
            {
                avatarComponent.transform.rotation = followRotation.rotation;
            }
        }
    }
}
