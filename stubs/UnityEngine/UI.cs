// Stand-in for the game engine's UnityEngine.UI API (stubs/UnityEngine): canvas, graphics, buttons, raycaster, layout groups.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, WorldSpace = 2 }

    /// <summary>The root of a UI; it only keeps how it is drawn and with which camera.</summary>
    public partial class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
    }

    [Serializable]
    public partial struct LayerMask
    {
        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    }
}

namespace UnityEngine.UI
{
    /// <summary>A drawn UI element: only its colour is kept.</summary>
    public abstract partial class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public partial class Image : Graphic
    {
    }

    public partial class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    /// <summary>
    /// A UI element the user can operate while interactable. Its target graphic defaults to a Graphic
    /// on the same object.
    /// </summary>
    public partial class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }

        protected override void Awake()
        {
            if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
        }

        public virtual bool IsInteractable() => interactable;
    }

    /// <summary>A left pointer click on an active, interactable button invokes onClick.</summary>
    public partial class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    /// <summary>Finds the graphics of a canvas under a pointer; only its settings are kept here.</summary>
    public partial class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, ThreeD = 2 }

        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; } = BlockingObjects.None;

        /// <summary>Layers that block graphics behind them (-1: all); protected, as VRTKCanvas copies it by reflection.</summary>
        [SerializeField] protected LayerMask m_BlockingMask = -1;
    }

    /// <summary>Lays out its children; the layout itself is not computed here.</summary>
    public abstract partial class LayoutGroup : UIBehaviour
    {
    }
}
