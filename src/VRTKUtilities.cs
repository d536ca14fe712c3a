using UnityEngine;
using VRTK;

// Some additional utility methods that might be useful
public static class VRTKUtilities
{

    public static bool IsSDKLoaded()
    {
        return VRTK_SDKManager.GetLoadedSDKSetup() != null;
    }

    public static bool IsCurrentSDKSimulator()
    {
        return IsSDKSimulator( VRTK_SDKManager.GetLoadedSDKSetup() );
    }

    public static bool IsSDKSimulator( VRTK_SDKSetup sdk )
    {
        // Counts both the desktop player and the sim system as simulators. A null setup, meaning
        // none is loaded, gives false.
        return sdk != null && ( sdk.systemSDKInfo.type == typeof( SDK_DesktopPlayerSystem ) || sdk.systemSDKInfo.type == typeof( SDK_SimSystem ) );
    }

    // Devices gets GetControllerHand, but I wanted this to work the other way as well. GetOtherHand.
    public static GameObject GetOtherController( GameObject controller )
    {
        // Stays null when the hand is neither Left nor Right, or when the other controller is not
        // found.
        GameObject otherController = null;
        var hand = VRTK_DeviceFinder.GetControllerHand( controller );
        if( hand == SDK_BaseController.ControllerHand.Right )
        {
            otherController = VRTK_DeviceFinder.GetControllerLeftHand( false );
        }
        else if( hand == SDK_BaseController.ControllerHand.Left )
        {
            otherController = VRTK_DeviceFinder.GetControllerRightHand( false );
        }
        return otherController;
    }

    // Extended Transform and Vector3 Classes (reapeated code because one can not cast a vector3 as a transform)
    public static float DistanceToHeadset( this Transform transform )
    {
        // Looks up the headset on every call. Callers in tight loops pay that lookup each time.
        var headset = VRTK_DeviceFinder.DeviceTransform( VRTK_DeviceFinder.Devices.Headset );
        return Vector3.Distance( transform.position, headset.position );
    }

    public static float DistanceToHeadset( this Vector3 position )
    {
        var headset = VRTK_DeviceFinder.DeviceTransform( VRTK_DeviceFinder.Devices.Headset );
        return Vector3.Distance( position, headset.position );
    }

    public static Vector3 TrueClosestPoint( this Collider c, Vector3 position )
    {
        RaycastHit hit;
        Physics.Raycast( position, Vector3.zero - ( position - c.transform.position ).normalized, out hit );
        return hit.point;
    }
}
