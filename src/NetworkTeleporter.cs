/*
 * Registers teleport destination listeners on both hand controllers and on every registered marker
 * that is neither a VRTK_Pointer nor one of those controllers, so each controller is registered
 * once.
 */
using UnityEngine;
using VRTK;

public class NetworkTeleporter : VRTK_HeightAdjustTeleport
{
    protected override void InitDestinationMarkerListeners(bool state)
    {
        var leftController = VRTK_DeviceFinder.GetControllerLeftHand();
        var rightController = VRTK_DeviceFinder.GetControllerRightHand();

        InitDestinationSetListener(leftController, state);
        InitDestinationSetListener(rightController, state);

        for (int i = 0; i < VRTK_ObjectCache.registeredDestinationMarkers.Count; i++)
        {
            var marker = VRTK_ObjectCache.registeredDestinationMarkers[i];
            var isTeleport = !(marker is VRTK_Pointer);

            if ((marker.gameObject != leftController) && (marker.gameObject != rightController) && isTeleport)
            {
                InitDestinationSetListener(marker.gameObject, state);
            }
        }
    }
}
