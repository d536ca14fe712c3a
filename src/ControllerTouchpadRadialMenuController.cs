using UnityEngine;

/// <summary>
/// Marks a radial menu as driven from the touchpad of the controller that carries it: the
/// manager mounts the menu on the controller, and the menu's own touchpad handling picks the
/// buttons.
/// </summary>
public class ControllerTouchpadRadialMenuController : MonoBehaviour
{
    protected RadialMenu menu;

    protected virtual void Awake()
    {
        menu = GetComponent<RadialMenu>();
    }
}
