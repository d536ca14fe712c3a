// Stand-in for the VRTK library (stubs/VRTK): destination markers, pointers, teleport, UI pointer and canvas, radial menu.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VRTK
{
    public struct DestinationMarkerEventArgs
    {
        public Vector3 destinationPosition;
    }

    public delegate void DestinationMarkerEventHandler(object sender, DestinationMarkerEventArgs e);

    public static class VRTK_ObjectCache
    {
        public static List<VRTK_DestinationMarker> registeredDestinationMarkers = new List<VRTK_DestinationMarker>();
    }

    /// <summary>Something that sets teleport destinations; registered in the object cache while enabled.</summary>
    public class VRTK_DestinationMarker : MonoBehaviour
    {
        public event DestinationMarkerEventHandler DestinationMarkerSet;

        protected virtual void OnEnable()
        {
            VRTK_ObjectCache.registeredDestinationMarkers.RemoveAll(m => m == null);
            if (!VRTK_ObjectCache.registeredDestinationMarkers.Contains(this))
            {
                VRTK_ObjectCache.registeredDestinationMarkers.Add(this);
            }
        }

        protected virtual void OnDisable()
        {
            VRTK_ObjectCache.registeredDestinationMarkers.Remove(this);
        }

        /// <summary>Raises DestinationMarkerSet: the destination has been chosen.</summary>
        public virtual void OnDestinationMarkerSet(DestinationMarkerEventArgs e)
        {
            DestinationMarkerSet?.Invoke(this, e);
        }
    }

    /// <summary>A pointer beam; active while switched on and enabled.</summary>
    public class VRTK_Pointer : VRTK_DestinationMarker
    {
        protected bool pointerActive;

        public virtual bool IsPointerActive() => pointerActive && isActiveAndEnabled;

        public virtual void Toggle(bool state)
        {
            pointerActive = state;
        }
    }

    public class VRTK_StraightPointerRenderer : MonoBehaviour
    {
        public float maximumLength = 100f;
    }

    /// <summary>
    /// Listens to the registered destination markers once an SDK setup is loaded and moves the play
    /// area to each destination they set.
    /// </summary>
    public class VRTK_BasicTeleport : MonoBehaviour
    {
        private readonly HashSet<VRTK_DestinationMarker> listenedMarkers = new HashSet<VRTK_DestinationMarker>();
        private VRTK_SDKManager manager;

        protected virtual void OnEnable()
        {
            manager = VRTK_SDKManager.instance;
            if (manager != null)
            {
                manager.LoadedSetupChanged += LoadedSetupChanged;
            }
            if (VRTK_SDKManager.GetLoadedSDKSetup() != null)
            {
                InitDestinationMarkerListeners(true);
            }
        }

        protected virtual void OnDisable()
        {
            if (manager != null)
            {
                manager.LoadedSetupChanged -= LoadedSetupChanged;
            }
            InitDestinationMarkerListeners(false);
        }

        private void LoadedSetupChanged(VRTK_SDKManager sender, LoadedSetupChangeEventArgs e)
        {
            if (e.currentSetup != null)
            {
                InitDestinationMarkerListeners(true);
            }
        }

        protected virtual void InitDestinationMarkerListeners(bool state)
        {
            VRTK_ObjectCache.registeredDestinationMarkers.RemoveAll(m => m == null);
            foreach (VRTK_DestinationMarker marker in new List<VRTK_DestinationMarker>(VRTK_ObjectCache.registeredDestinationMarkers))
            {
                InitDestinationSetListener(marker.gameObject, state);
            }
        }

        /// <summary>(Un)subscribes every destination marker on the object and its children, once each.</summary>
        protected void InitDestinationSetListener(GameObject markerMaker, bool register)
        {
            if (markerMaker == null)
            {
                return;
            }
            foreach (VRTK_DestinationMarker marker in markerMaker.GetComponentsInChildren<VRTK_DestinationMarker>(true))
            {
                if (register && listenedMarkers.Add(marker))
                {
                    marker.DestinationMarkerSet += DoTeleport;
                }
                else if (!register && listenedMarkers.Remove(marker))
                {
                    marker.DestinationMarkerSet -= DoTeleport;
                }
            }
        }

        /// <summary>Moves the play area to the destination.</summary>
        protected virtual void DoTeleport(object sender, DestinationMarkerEventArgs e)
        {
            Transform playArea = VRTK_DeviceFinder.PlayAreaTransform();
            if (playArea == null)
            {
                return;
            }
            // The play area moves straight to the destination here, with no fade, no check that
            // the location is valid and no offset for where the headset stands inside the play
            // area; the library's teleport applies all of these.
            playArea.position = e.destinationPosition;
        }
    }

    /// <summary>
    /// Adds nothing here, so it teleports exactly like the basic one; the library's version also
    /// sets the height from the floor under the destination.
    /// </summary>
    public class VRTK_HeightAdjustTeleport : VRTK_BasicTeleport
    {
    }

    /// <summary>
    /// Points at UI along the object's forward axis. While active, each LateUpdate casts a ray up
    /// to maximumLength and reports the hit (or the miss) in pointerEventData.
    /// </summary>
    public class VRTK_UIPointer : MonoBehaviour
    {
        public enum ActivationMethods { HoldButton, ToggleButton, AlwaysOn }

        public VRTK_ControllerEvents.ButtonAlias activationButton = VRTK_ControllerEvents.ButtonAlias.TouchpadPress;
        public ActivationMethods activationMode = ActivationMethods.HoldButton;
        public float maximumLength = 10f;
        public VRTK_ControllerEvents controllerEvents;
        public PointerEventData pointerEventData;

        /// <summary>Whether the activation button currently holds (or has toggled) the pointer on.</summary>
        public bool activationButtonHeld;

        protected virtual void Awake()
        {
            pointerEventData = new PointerEventData(EventSystem.current);
        }

        protected virtual void OnEnable()
        {
            if (controllerEvents == null)
            {
                controllerEvents = GetComponent<VRTK_ControllerEvents>();
            }
            if (controllerEvents != null)
            {
                controllerEvents.SubscribeToButtonAliasEvent(activationButton, true, ActivationButtonPressed);
                controllerEvents.SubscribeToButtonAliasEvent(activationButton, false, ActivationButtonReleased);
            }
        }

        protected virtual void OnDisable()
        {
            if (controllerEvents != null)
            {
                controllerEvents.UnsubscribeToButtonAliasEvent(activationButton, true, ActivationButtonPressed);
                controllerEvents.UnsubscribeToButtonAliasEvent(activationButton, false, ActivationButtonReleased);
            }
        }

        private void ActivationButtonPressed(object sender, ControllerInteractionEventArgs e)
        {
            activationButtonHeld = activationMode == ActivationMethods.ToggleButton ? !activationButtonHeld : true;
        }

        private void ActivationButtonReleased(object sender, ControllerInteractionEventArgs e)
        {
            if (activationMode == ActivationMethods.HoldButton)
            {
                activationButtonHeld = false;
            }
        }

        public virtual bool PointerActive() => activationMode == ActivationMethods.AlwaysOn || activationButtonHeld;

        protected virtual void LateUpdate()
        {
            if (pointerEventData == null)
            {
                return;
            }
            RaycastResult result = new RaycastResult();
            pointerEventData.hovered.Clear();
            if (PointerActive())
            {
                // Only physics colliders are hit here; the library's UI pointer finds UI elements
                // through its event system input module and the canvas graphic raycasters.
                if (Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, maximumLength))
                {
                    GameObject hitObject = hit.collider.gameObject;
                    result.gameObject = hitObject;
                    result.module = hitObject.GetComponentInParent<BaseRaycaster>();
                    result.distance = hit.distance;
                    result.worldPosition = hit.point;
                    pointerEventData.hovered.Add(hitObject);
                }
                else
                {
                    result.worldPosition = transform.position + transform.forward * maximumLength;
                }
            }
            pointerEventData.pointerCurrentRaycast = result;
        }
    }

    /// <summary>Makes a world space canvas usable by UI pointers: SetupCanvas runs on each enable.</summary>
    public class VRTK_UICanvas : MonoBehaviour
    {
        protected const string DraggablePanelName = "VRTK_UICANVAS_DRAGGABLE_PANEL";

        protected BoxCollider canvasBoxCollider;
        protected Rigidbody canvasRigidBody;
        protected Coroutine draggablePanelCreation;

        protected virtual void OnEnable()
        {
            SetupCanvas();
        }

        protected virtual void OnDisable()
        {
            if (draggablePanelCreation != null)
            {
                StopCoroutine(draggablePanelCreation);
                draggablePanelCreation = null;
            }
        }

        protected virtual void SetupCanvas()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || canvas.renderMode != RenderMode.WorldSpace)
            {
                VRTK_Logger.Error(VRTK_Logger.GetCommonMessage(VRTK_Logger.CommonMessageKeys.REQUIRED_COMPONENT_MISSING_FROM_GAMEOBJECT, "VRTK_UICanvas", "Canvas", "the same", " set to world space"));
                return;
            }
            if (GetComponent<VRTK_UIGraphicRaycaster2>() == null)
            {
                gameObject.AddComponent<VRTK_UIGraphicRaycaster2>();
            }
            Vector2 size = canvas.GetComponent<RectTransform>().sizeDelta;
            draggablePanelCreation = StartCoroutine(CreateDraggablePanel(canvas, size));
            CreateActivator(canvas, size);
        }

        /// <summary>After a frame, adds the panel behind the canvas content that drags land on (once).</summary>
        protected virtual IEnumerator CreateDraggablePanel(Canvas canvas, Vector2 size)
        {
            yield return null;
            if (canvas != null && canvas.transform.Find(DraggablePanelName) == null)
            {
                GameObject panel = new GameObject(DraggablePanelName);
                panel.transform.SetParent(canvas.transform, false);
                panel.transform.SetSiblingIndex(0);
            }
            draggablePanelCreation = null;
        }

        /// <summary>Auto-activation of nearby pointers is not part of this stand-in: no activator is made.</summary>
        protected virtual void CreateActivator(Canvas canvas, Vector2 size)
        {
        }
    }

    /// <summary>The graphic raycaster that VRTK canvases use.</summary>
    public class VRTK_UIGraphicRaycaster2 : GraphicRaycaster
    {
    }

    /// <summary>A ring of buttons that can be shown and hidden.</summary>
    public class VRTK_RadialMenu : MonoBehaviour
    {
        [Serializable]
        public class RadialMenuButton
        {
        }

        public List<RadialMenuButton> buttons = new List<RadialMenuButton>();

        public bool isShown { get; protected set; }

        public virtual void AddButton(RadialMenuButton button)
        {
            buttons.Add(button);
        }

        public virtual void ShowMenu()
        {
            isShown = true;
        }

        /// <summary>Hides the menu when forced.</summary>
        public virtual void HideMenu(bool force)
        {
            if (force)
            {
                isShown = false;
            }
        }

        public virtual void StopTouching()
        {
        }
    }
}
