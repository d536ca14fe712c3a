using System.Collections.Generic;
using UnityEngine;
using VRTK;
using UnityEngine.UI;
using InteractionSystem;

/// <summary>
/// Singleton that owns the open lists. Items open and close by being activated or deactivated,
/// since their OnEnable and OnDisable call OpenItem and CloseItem.
/// </summary>
public class VRTKUIManager : MonoBehaviour {
    public static VRTKUIManager instance;

    public List<VRTKUIItem> openOverlayItems     = new List<VRTKUIItem>();
    public List<VRTKUIItem> openWorldSpaceItems  = new List<VRTKUIItem>();

    public bool closeAllOnAwake                     = true;
    public GameObject simulatorUICamera;            /* NOTE: This is just here to make switching between SDKs easier */
    public GameObject desktopCamera;            /* NOTE: This is just here to make switching between SDKs easier */
    public Canvas overlayCanvas;
    public Canvas worldSpaceCanvas;
    public VRTKUIItem lookAtDesktopMessage;
    public GameObject solitaryConfinement;

    private bool currentSDKIsSimulator              = true;
    private static readonly Vector3 hidePosition    = new Vector3( 0, -100, 0 );
    private DesktopPlayerInput simulator            = null;

    #region Open and Close
    public bool OpenItem( VRTKUIItem item )
    {
        switch( item.location )
        {
            case VRTKUIItemLocation.Overlay:
            {
                return OpenOverlayItem( item );
            }
            case VRTKUIItemLocation.WorldSpace:
            {
                return OpenWorldSpaceItem( item );
            }
            // Either is resolved from currentSDKIsSimulator at call time. CloseItem and IsItemOpen
            // resolve it the same way, so they look in the list it was opened into only if the SDK
            // has not switched in between.
            case VRTKUIItemLocation.Either:
            {
                if( currentSDKIsSimulator )
                {
                    return OpenOverlayItem( item );
                }
                else
                {
                    return OpenWorldSpaceItem( item );
                }
            }
        }
        return false;
    }

    public bool CloseItem( VRTKUIItem item )
    {
        switch( item.location )
        {
            case VRTKUIItemLocation.Overlay:
            {
                return CloseOverlayItem( item );
            }
            case VRTKUIItemLocation.WorldSpace:
            {
                return CloseWorldSpaceItem( item );
            }
            case VRTKUIItemLocation.Either:
            {
                if( currentSDKIsSimulator )
                {
                    return CloseOverlayItem( item );
                }
                else
                {
                    return CloseWorldSpaceItem( item );
                }
            }
        }
        return false;
    }

    // It doesn't matter if the item was opened as overlay or worldspace,
    // this method should detemine what the item was opened as and check in the appriopriate list.
    public bool IsItemOpen( VRTKUIItem item )
    {
        switch (item.location)
        {
            case VRTKUIItemLocation.Overlay:
                {
                    return openOverlayItems.Contains(item);
                }
            case VRTKUIItemLocation.WorldSpace:
                {
                    return openWorldSpaceItems.Contains(item);
                }
            case VRTKUIItemLocation.Either:
                {
                    if (currentSDKIsSimulator)
                    {
                        return openOverlayItems.Contains(item);
                    }
                    else
                    {
                        return openWorldSpaceItems.Contains(item);
                    }
                }
        }
        return false;
    }

    public void CloseAll()
    {
        CloseAllOverlay();
        CloseAllWorldSpace();
    }

    public void CloseAllOverlay()
    {
        if( openOverlayItems.Count > 0 )
        {
            // Deactivating an item removes it from openOverlayItems through OnDisable, so
            // iteration runs over a copy.
            var cachedItems = new List<VRTKUIItem>( openOverlayItems );
            foreach( VRTKUIItem item in cachedItems )
            {
                item.gameObject.SetActive( false );
            }
        }
    }

    public void CloseAllWorldSpace()
    {
        if( openWorldSpaceItems.Count > 0 )
        {
            var cachedItems = new List<VRTKUIItem>( openWorldSpaceItems );
            foreach( VRTKUIItem item in cachedItems )
            {
                item.gameObject.SetActive( false );
            }
        }
    }
    #endregion

    #region Event Handlers
    public virtual void OnSimulatorLoaded( VRTK_SDKSetup sdk )
    {
        if( desktopCamera.activeInHierarchy )
        {
            desktopCamera.SetActive( false );
        }
        overlayCanvas.worldCamera = simulatorUICamera.GetComponentInChildren< Camera >();
        // Overlay items already open when the simulator loads keep it paused.
        PauseSimulator( openOverlayItems.Count > 0 );
        currentSDKIsSimulator = true;
    }

    public virtual void OnVRLoaded( VRTK_SDKSetup sdk )
    {
        // Unpauses first because pausing only applies while the simulator is the current SDK.
        PauseSimulator( false );
        if( simulatorUICamera.activeInHierarchy )
        {
        	simulatorUICamera.SetActive( false );
        }
		desktopCamera.SetActive( true );
        overlayCanvas.worldCamera = desktopCamera.GetComponentInChildren< Camera >();
        currentSDKIsSimulator = false;
    }

    #endregion

    #region State Managment Code
    bool OpenOverlayItem( VRTKUIItem item )
    {
        if( openOverlayItems.Contains( item ) )
        {
            // An overlay item can not be opened if its already in the list
            return false;
        }
        openOverlayItems.Add( item );
        // Only the first open overlay item pauses the simulator. The matching unpause happens when
        // the last one closes.
        if( openOverlayItems.Count == 1 && currentSDKIsSimulator )
        {
            PauseSimulator( true );
        }
        if( item.transform.parent != overlayCanvas.transform )
        {
            item.transform.parent = overlayCanvas.transform;
        }
        // priority is the sibling index taken from the item's original position under its canvas.
        // Later siblings draw over earlier ones.
        item.transform.SetSiblingIndex( item.priority );

        // In the headset an overlay item is only visible on the desktop. A focus-forcing one
        // therefore blocks input and tells the wearer to look at the desktop.
        if( !currentSDKIsSimulator && item.forceFocus )
        {
            ForceDesktopFocus( true );
        }
        return true;
    }

    bool OpenWorldSpaceItem( VRTKUIItem item )
    {
        if( openWorldSpaceItems.Contains( item ) )
        {
            //A worldspace item can not be opened if its already in the list
            return false;
        }
        // Only one world-space item may be open at a time. A focus-forcing item closes the others,
        // and any other item is refused.
        if( openWorldSpaceItems.Count > 0 )
        {
            // We do not want stacking UI Elements, so they need to close, unless they force focus, then we want to close all other ones.
            if( item.forceFocus )
            {
                // Close all items if there are open items in the openWorldSpaceItems list
                var cachedItems = new List<VRTKUIItem>( openWorldSpaceItems );
                foreach( VRTKUIItem openItems in cachedItems )
                {
                    CloseItem( openItems );
                    openItems.gameObject.SetActive( false );
                }
            }
            else
            {
                // If this newly opened worldspace item is not forcing focus, skip opening it.
                return false;
            }
        }
        openWorldSpaceItems.Add( item );
        if( item.transform.parent != worldSpaceCanvas.transform )
        {
            item.transform.parent = worldSpaceCanvas.transform;
        }
        item.transform.SetSiblingIndex( item.priority );
        // Brings the canvas to the headset each time an item opens.
        worldSpaceCanvas.GetComponent< CustomFollow_VRTKHeadset >().Follow();
        return true;
    }

    bool CloseOverlayItem( VRTKUIItem item )
    {
        if( !openOverlayItems.Contains( item ) )
        {
            // An overlay item can not be closed if its not in the list
            return false;
        }
        openOverlayItems.Remove( item );
        // Desktop focus is released only when no remaining overlay item forces it.
        if( !currentSDKIsSimulator )
        {
            // Going to check if any focus forced items are open
            bool focusForced = openOverlayItems.Exists( i => i.forceFocus );
            if( !focusForced )
            {
                ForceDesktopFocus( false );
            }
        }
        if( openOverlayItems.Count == 0 && currentSDKIsSimulator )
        {
            PauseSimulator( false );
        }
        return true;
    }

    bool CloseWorldSpaceItem( VRTKUIItem item )
    {
        if( !openWorldSpaceItems.Contains( item ) )
        {
            // A worldspace item can not be closed if its not in the list
            return false;
        }
        openWorldSpaceItems.Remove( item );
        bool focusForced = openWorldSpaceItems.Exists( i => i.forceFocus );
        // The canvas is hidden by moving it to hidePosition, 100 units below the origin, rather
        // than by disabling it.
        if( openWorldSpaceItems.Count == 0 )
        {
            // hide
            worldSpaceCanvas.transform.position = hidePosition;
        }
        return true;
    }
    #endregion

    #region Utilities
    void PauseSimulator( bool pause )
    {
        if (simulator == null)
        {
            // Looked up lazily, including inactive objects, because it may only exist once the
            // simulator SDK has loaded.
            simulator = VRTK_SharedMethods.FindEvenInactiveComponent<DesktopPlayerInput>(true);
        }
        if ( simulator != null ) // Either the SDK is loaded and this is not needed, or the SDK is not loaded and this IS needed.
        {
            var cam = simulator.GetComponentInChildren< Camera >( true );
            VRTK_Pauser.PauseInput( pause );
            // Some UIs lock or hide the cursor, so we unlock/show it when simulator is paused and vice versa.
            if ( simulator.gameObject.activeInHierarchy == true ) // Cursor changes kill DesktopPlayerInput
            {
                Cursor.lockState = pause ? CursorLockMode.None : CursorLockMode.Locked;
                Cursor.visible = pause;
            }
            if( pause == true ) // Pause UI
            {
                // The UI camera takes the simulator camera's pose before the swap, so the view
                // does not jump.
                simulatorUICamera.transform.CopyGlobalTransform( cam.transform, true, true ); // overlay canvas follows the mouse
                cam.gameObject.SetActive( false ); // disable camera
                simulatorUICamera.SetActive( true ); // Enable UI camera
            }
            else // Unpause UI
            {
                simulatorUICamera.SetActive( false ); // disable UI camera
                cam.gameObject.SetActive( true ); // enable camera
            }
        }
    }

    /// <summary>
    /// Blocks headset input, places solitaryConfinement at the play area and shows the
    /// look-at-desktop message. Passing false undoes all three.
    /// </summary>
    void ForceDesktopFocus( bool pause )
    {
        VRTK_Pauser.PauseInput( pause );
        if( pause == true )
        {
            var playArea = VRTK_DeviceFinder.PlayAreaTransform();
            solitaryConfinement.transform.position = playArea.position;
        }
        solitaryConfinement.SetActive( pause );

        lookAtDesktopMessage.gameObject.SetActive( pause );
    }
    #endregion

    void Awake()
    {
        // A later duplicate destroys its whole GameObject, not just this component.
        if( instance != null && instance != this )
        {
            Destroy( gameObject );
            return;
        }
        instance = this;
        // Both cameras start off. OnSimulatorLoaded or OnVRLoaded enables the one that is needed.
        simulatorUICamera.SetActive( false );
        desktopCamera.SetActive( false );
        solitaryConfinement.SetActive( false );

        // Set all items locations and priority
        SetPriority();

        // Only deactivates items that have already registered in the open lists.
        if( closeAllOnAwake )
            CloseAll();
    }

    private void SetPriority()
    {
        // Overwrites the inspector location and priority of every item directly under either
        // canvas. Items elsewhere keep their own values.
        for( int i = 0; i < overlayCanvas.transform.childCount; i++ )
        {
            VRTKUIItem item = overlayCanvas.transform.GetChild( i ).GetComponent< VRTKUIItem >();
            if( item != null )
            {
                item.location   = VRTKUIItemLocation.Overlay;
                item.priority   = i;
            }
        }
        for( int i = 0; i < worldSpaceCanvas.transform.childCount; i++ )
        {
            VRTKUIItem item = worldSpaceCanvas.transform.GetChild( i ).GetComponent< VRTKUIItem >();
            if( item != null )
            {
                item.location   = VRTKUIItemLocation.WorldSpace;
                item.priority   = i;
            }
        }
        // Gives the message a sibling index past the other children so it draws on top.
        lookAtDesktopMessage.priority = 100;
    }

    private void OnDestroy()
    {
        // Make mouse is visable when simulator is destroyed.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
