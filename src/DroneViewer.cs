/*
 * Shows a drone's camera feed in a RawImage, subscribing on Initialize and on re-enable and
 * unsubscribing on disable, so the drone's camera only runs while it has a subscriber.
 */
using UnityEngine;
using UnityEngine.UI;

public class DroneViewer : MonoBehaviour
{
    public RelayDrone drone;
    public RawImage rawImage;
    public GameObject droneColorObject;

    public void Initialize(RelayDrone drone)
    {
        this.drone = drone;

        rawImage.texture = drone.SubscribeToDroneView(this);
    }

    /// <summary>
    /// A viewer enabled again after Initialize subscribes again.
    /// </summary>
    private void OnEnable()
    {
        if (drone != null)
            rawImage.texture = drone.SubscribeToDroneView(this);
    }

    private void OnDisable()
    {
        drone.UnsubscribeToDroneView(this);
    }
}
