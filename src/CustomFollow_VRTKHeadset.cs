using UnityEngine;
using VRTK;

/// <summary>
/// Follows the camera of the loaded headset; does nothing while there is none.
/// </summary>
public class CustomFollow_VRTKHeadset : CustomFollow
{
    public override void Follow()
    {
        Transform headset = VRTK_DeviceFinder.HeadsetCamera();
        gameObjectToFollow = headset != null ? headset.gameObject : null;

        base.Follow();
    }
}
