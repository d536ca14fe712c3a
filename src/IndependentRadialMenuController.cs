using UnityEngine;

/// <summary>
/// Marks a radial menu as driven from the object it sits on rather than from a controller's
/// touchpad: the manager places it over the interactable, where pointing at its buttons picks
/// them.
/// </summary>
public class IndependentRadialMenuController : MonoBehaviour
{
    protected RadialMenu menu;

    protected virtual void Awake()
    {
        menu = GetComponent<RadialMenu>();
    }
}
