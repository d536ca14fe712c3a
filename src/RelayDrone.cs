/*
 * Owns a drone's camera output, colour and local control state. Awake creates a 3840 by 2160
 * render texture with a 24-bit depth buffer unless one is assigned, points viewCamera at it and
 * picks a colour. Viewers subscribe to get the texture, and the camera object is active only while
 * at least one subscriber is registered. TakeControl and ReleaseControl switch the indicators and
 * the RelayDroneController list, then raise ControlTaken or ControlReleased, which
 * NetworkRelayDrone forwards to other peers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RelayDrone : MonoBehaviour
{
    public bool controlling = false;

    [Header("Drone Objects")]
    public GameObject droneColorIndicator;
    public GameObject droneControllingIndicator;
    public List<RelayDroneController> controllers = new List<RelayDroneController>();

    [Header("Screen Objects")]
    [SerializeField] RenderTexture renderTexture;
    public Camera viewCamera;
    public Image onScreenColorIndicator;
    public Image onScreenControllingIndicator;

    /// <summary>
    /// White until SetColor runs in Awake.
    /// </summary>
    private Color droneColor = Color.white;

    public Color DroneColor
    {
        get
        {
            return droneColor;
        }
        set
        {
            droneColor = value;
            droneColorIndicator.SetColorRecursive(droneColor, null, true);
            onScreenColorIndicator.color = droneColor;
        }
    }

    public System.Action ControlTaken;
    public System.Action ControlReleased;

    List<Behaviour> viewing = new List<Behaviour>();
    bool createdTexture;

    private void Awake()
    {
        if (renderTexture == null)
        {
            //Create a render texture
            renderTexture = new RenderTexture(3840, 2160, 24);
            renderTexture.Create();
            createdTexture = true;
        }

        //Link renderTexture to viewCamera
        viewCamera.targetTexture = renderTexture;

        //Generate and set color
        SetColor();
    }

    /// <summary>
    /// Releases the texture's GPU memory; this also applies to a texture assigned in the inspector.
    /// A texture the drone created itself is destroyed too.
    /// </summary>
    private void OnDestroy()
    {
        viewing.Clear();
        if (renderTexture != null)
        {
            renderTexture.Release();
            if (createdTexture) Destroy(renderTexture);
        }
    }

    public virtual void TakeControl()
    {
        // Guarded, so repeated calls do nothing while control is held.
        if (controlling == false)
        {
            droneControllingIndicator.SetColorRecursive(Color.red);
            onScreenControllingIndicator.gameObject.SetActive(true);

            foreach (RelayDroneController controller in controllers)
            {
                // Only enabled controllers take control, while ReleaseControl releases every
                // controller in the list.
                if(controller.enabled)
                {
                    controller.TakeControl();
                }
            }

            controlling = true;
            ControlTaken?.Invoke();
        }
    }

    public virtual void ReleaseControl()
    {
        if (controlling == true)
        {
            // Cleared first, so a re-entrant ReleaseControl, such as one from a
            // RelayDroneController's OnDisable, finds it false and returns.
            controlling = false;

            droneControllingIndicator.SetColorRecursive(Color.white);
            onScreenControllingIndicator.gameObject.SetActive(false);

            foreach (RelayDroneController controller in controllers)
            {
                controller.ReleaseControl();
            }

            ControlReleased?.Invoke();
        }
    }

    public virtual RenderTexture SubscribeToDroneView(Behaviour givenBehaviour)
    {
        // Duplicate subscriptions are ignored; the camera turns on when the first subscriber
        // arrives, and the texture is returned either way.
        if (!viewing.Contains(givenBehaviour))
        {
            if (viewing.Count == 0)
            {
                viewCamera.gameObject.SetActive(true);
            }
            viewing.Add(givenBehaviour);
        }

        return renderTexture;
    }

    public virtual void UnsubscribeToDroneView(Behaviour givenBehaviour)
    {
        // Remove returns false for a behaviour that was never subscribed, leaving the camera
        // alone; the camera turns off when the last subscriber leaves.
        if (viewing.Remove(givenBehaviour))
        {
            if (viewing.Count == 0)
            {
                viewCamera.gameObject.SetActive(false);
            }
        }
    }

    private void SetColor()
    {
        int droneCount = SharedMethods.FindEvenInactiveComponents<RelayDrone>().Length;
        // The hue steps down 0.15 per drone and wraps: a count of 1 gives 0.85, 2 gives 0.7, and 7
        // gives 1.05 % 1, about 0.05, so the hue is about 0.95.
        float colorStep = 1 - (droneCount * 0.15f % 1);
        DroneColor = Color.HSVToRGB(colorStep, 1, 1);
    }
}
