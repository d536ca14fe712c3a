using System.Collections.Generic;
using UnityEngine;
using VRTK;


/// <summary>
/// Holds a touch component, a UI pointer and a list of hovered objects, with no behaviour.
/// </summary>
public class VRTKControllerHoverProvider : MonoBehaviour
{
    public VRTK_InteractTouch interactTouch;

    public VRTK_UIPointer UIPointer;

    public List<GameObject> hovering = new List<GameObject>();
}
