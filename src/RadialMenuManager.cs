/*
 * Builds one radial menu from the prefab for each entry in the menus list and cycles through them
 * with a controller button. Initialize chooses the input type from the headset: a simulator uses
 * Object, anything else uses Controller. It then regenerates the menus and subscribes to the
 * button on both hands. Each press first positions the menus, either on the pressing controller or
 * over the interactable object. The press then advances a state held in currentOpenMenu: from
 * closed it opens the first menu, each later press closes the current menu and opens the next, and
 * after the last menu all are closed again. RadialMenuOpened and RadialMenuClosed mark the start
 * and end of that cycle.
 */
using UnityEngine;
using System.Collections.Generic;
using VRTK;
using static VRTK.VRTK_RadialMenu;

#pragma warning disable 0067 // The event 'RadialMenuManager.RadialMenuButtonPressed' is never used

[ExecuteInEditMode]
public class RadialMenuManager : MonoBehaviour
{
    public enum InputType
    {
        Controller,
        Object
    }

    public VRTK_ControllerEvents.ButtonAlias controllerMenuButton = VRTK_ControllerEvents.ButtonAlias.ButtonOnePress;

    public VRTK_InteractableObject interactableObject;
    public GameObject radialMenuPrefab;

    [Tooltip("The menus that will be created")]
    public List<RadialMenuObject> menus = new List<RadialMenuObject>();

    /// <summary>
    /// Instantiated menu objects in the same order as the menus list; currentOpenMenu indexes into
    /// this list.
    /// </summary>
    protected List<GameObject> Menus = new List<GameObject>();
    public InputType inputType = InputType.Object;

    /// <summary>
    /// -1 means no menu is open.
    /// </summary>
    protected int currentOpenMenu = -1;

    public event RadialMenuManagerEventHandler RadialMenuOpened;
    public event RadialMenuManagerEventHandler RadialMenuClosed;
    public event RadialMenuManagerEventHandler RadialMenuButtonPressed;

    public virtual void Initialize(VRTK_InteractableObject controllingObject = null)
    {
        // Overwrites any inspector value each time Initialize runs.
        inputType = FindInputType();

        if(controllingObject != null)
        {
            interactableObject = controllingObject;
        }

        RegenerateMenus();
        ListenForControllerMenuButtonPress(true);
    }

    public virtual void RegenerateMenus()
    {
        //Create a selection menu
        RemoveAllMenus();
        int positionCount = 0;
        foreach (RadialMenuObject menu in menus)
        {
            // Each menu is created as a child of this transform, which is where GetMenu looks it
            // up by name.
            GameObject newMenu = Instantiate(radialMenuPrefab, transform);
            if(Application.isEditor)
            {
                // In the editor the menus are laid out in a row 0.275 units apart along x, so the
                // third menu (positionCount 2) sits at x 0.55.
                newMenu.transform.position = new Vector3(positionCount * 0.275f, 0);
            }
            newMenu.name = menu.menuName;

            Menus.Add(newMenu);

            RadialMenu radialMenu = newMenu.GetComponentInChildren<RadialMenu>();
            if (radialMenu == null)
            {
                Debug.LogError("RadialMenuUI not found in prefab");
            }
            if (inputType == InputType.Controller)
            {
                // The input type decides which controller component drives the new menu: touchpad
                // input for Controller, independent input for Object.
                radialMenu.gameObject.AddComponent<ControllerTouchpadRadialMenuController>();
            }
            else if (inputType == InputType.Object)
            {
                radialMenu.gameObject.AddComponent<IndependentRadialMenuController>();
            }
            positionCount++;
        }
    }

    public virtual void AddButtonToMenu(string menuName, RadialMenuButton button)
    {
        GetMenu(menuName, out GameObject menu);
        menu.GetComponentInChildren<RadialMenu>().AddButton(button);
    }

    protected virtual void RemoveAllMenus()
    {
        if (Menus != null)
        {
            for (int i = 0; i < Menus.Count; i++)
            {
                // DestroyImmediate also works in edit mode, which this ExecuteInEditMode class can
                // run in.
                DestroyImmediate(Menus[i]);
            }
            Menus.Clear();
        }
    }

    protected virtual void GetMenu(string menuName, out GameObject menu)
    {
        //Find parent menu object
        Transform menuTransform = transform.Find(menuName);

        if (menuTransform != null)
        {
            menu = menuTransform.gameObject;
        }
        else
        {
            Debug.LogError("No menu by the name of \"" + menuName + "\" was found");
            menu = null;
        }
    }

    protected virtual void ListenForControllerMenuButtonPress(bool listen)
    {
        GameObject left = VRTK_DeviceFinder.GetControllerLeftHand();
        GameObject right = VRTK_DeviceFinder.GetControllerRightHand();

        // If either hand is missing, neither hand is subscribed or unsubscribed.
        if(left == null || right == null)
        {
            return;
        }

        if (listen)
        {
            left.GetComponent<VRTK_ControllerEvents>().SubscribeToButtonAliasEvent(controllerMenuButton, true, OnControllerMenuButtonPressed);
            right.GetComponent<VRTK_ControllerEvents>().SubscribeToButtonAliasEvent(controllerMenuButton, true, OnControllerMenuButtonPressed);
        }
        else
        {   
            left.GetComponent<VRTK_ControllerEvents>().UnsubscribeToButtonAliasEvent(controllerMenuButton, true, OnControllerMenuButtonPressed);
            right.GetComponent<VRTK_ControllerEvents>().UnsubscribeToButtonAliasEvent(controllerMenuButton, true, OnControllerMenuButtonPressed);
        }
    }

    protected virtual void OnControllerMenuButtonPressed(object sender, ControllerInteractionEventArgs e)
    {
        // The script alias is the controller object that the menu attaches to and whose use and
        // touch are stopped.
        ControllerMenuButtonPressed(e.controllerReference.scriptAlias);
    }

    protected virtual void ControllerMenuButtonPressed(GameObject controller)
    {
        if(inputType == InputType.Controller)
        {
            //Move this object with the controller
            transform.parent = controller.transform;
            // Fixed offset and tilt relative to the controller, with the scale reset after
            // reparenting.
            transform.localPosition = new Vector3(0, 0.0093f, -0.0494f);
            transform.localEulerAngles = new Vector3(85.979f, 0f, 0f);
            transform.localScale = Vector3.one;
        }
        else if(inputType == InputType.Object)
        {
            //Put the radial menu on top of the object
            transform.position = interactableObject.transform.position;

            // Ends any use or touch the controller holds before the menu opens over the object.
            controller.GetComponent<VRTK_InteractUse>().ForceStopUsing();
            controller.GetComponent<VRTK_InteractTouch>().ForceStopTouching();
        }

        // With three menus, successive presses move currentOpenMenu from -1 to 0, 1, 2 and back to
        // -1, raising Closed on the fourth press.
        if (currentOpenMenu == -1)
        {
            RadialMenuOpened?.Invoke(this);
            OpenMenu(0);
            currentOpenMenu = 0;
        }
        else
        {
            CloseMenu(currentOpenMenu);

            int newMenuIndex = currentOpenMenu + 1;
            if (newMenuIndex < Menus.Count)
            {
                OpenMenu(newMenuIndex);
                currentOpenMenu = newMenuIndex;
            }
            else
            {
                currentOpenMenu = -1;
                RadialMenuClosed?.Invoke(this);
            }
        }
    }

    protected virtual void OpenMenu(int menuIndex)
    {
        Debug.Log("Open Menu " + menuIndex);
        Menus[menuIndex].GetComponentInChildren<RadialMenu>().ShowMenu();
    }

    protected virtual void CloseMenu(int menuIndex)
    {
        //Close the menu
        Menus[menuIndex].GetComponentInChildren<RadialMenu>().StopTouching();
        Menus[menuIndex].GetComponentInChildren<RadialMenu>().HideMenu(true);
    }

    protected virtual InputType FindInputType()
    {
        switch(VRTK_DeviceFinder.GetHeadsetType())
        {
            // Only the simulator headset uses Object input.
            case SDK_BaseHeadset.HeadsetType.Simulator:
                return InputType.Object;
            default:
                return InputType.Controller;
        }
    }

    protected virtual GameObject NewDummyInteractable()
    {
        return null;
    }

    protected virtual void OnDestroy()
    {
        // Removes the button subscriptions from both hands when this object is destroyed.
        ListenForControllerMenuButtonPress(false);
    }
}
