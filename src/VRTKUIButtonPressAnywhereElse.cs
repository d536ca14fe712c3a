using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using VRTK;

/// <summary>
/// Raises ControllerInteractedWithNotMe when a listed button is pressed on a controller that is
/// neither touching nor pointing at this object or any of its children.
/// </summary>
public class VRTKUIButtonPressAnywhereElse : MonoBehaviour {

	public List<VRTK_ControllerEvents.ButtonAlias> buttons = new List<VRTK_ControllerEvents.ButtonAlias>( new []
	{ 
		VRTK_ControllerEvents.ButtonAlias.TriggerPress,
		VRTK_ControllerEvents.ButtonAlias.GripPress,
		VRTK_ControllerEvents.ButtonAlias.ButtonOnePress,
		VRTK_ControllerEvents.ButtonAlias.ButtonTwoPress
	});

	public UnityEvent ControllerInteractedWithNotMe;

	private List<VRTK_ControllerEvents> listened = new List<VRTK_ControllerEvents>();

	#region Listening
	private void OnEnable()
	{
		StartCoroutine( WaitAndListen() );
	}

	private void OnDisable()
	{
		Unlisten();
	}

	/// <summary>
	/// Controllers may not exist yet on enable, so this retries at the end of every frame until at
	/// least one controller's events have been subscribed.
	/// </summary>
	private IEnumerator WaitAndListen()
	{
		while( listened.Count == 0 )
		{
			yield return new WaitForEndOfFrame();
			Listen();
		}
	}

	public virtual void Listen()
	{
		GameObject[] controllers = new []{
			VRTK_DeviceFinder.GetControllerLeftHand( false ),
			VRTK_DeviceFinder.GetControllerRightHand( false ),
		};

		foreach( GameObject controller in controllers )
		{
			if( controller != null )
			{
				VRTK_ControllerEvents events = controller.GetComponentInChildren<VRTK_ControllerEvents>();
				if( events != null )
				{
					// Stops before subscribing the same handler to the same controller twice when
					// Listen runs again.
					if( listened.Contains( events ) )
						return;

					foreach( VRTK.VRTK_ControllerEvents.ButtonAlias button in buttons )
						events.SubscribeToButtonAliasEvent( button, true, OnControllerButtonPressed );
					listened.Add( events );
				}
			}
		}
	}

	public virtual void Unlisten()
	{
		// Iterates a copy because entries are removed from listened inside the loop. Destroyed
		// controllers are skipped and dropped afterwards, so WaitAndListen waits for new ones.
		List<VRTK_ControllerEvents> cachedList = new List<VRTK_ControllerEvents>( listened );
		for( int i = 0; i < cachedList.Count; i++ )
		{
			VRTK_ControllerEvents events = cachedList[ i ];
			if( events != null )
			{
				foreach( VRTK.VRTK_ControllerEvents.ButtonAlias button in buttons )
					events.UnsubscribeToButtonAliasEvent( button, true, OnControllerButtonPressed );
				listened.Remove( events );
			}
		}
		listened.RemoveAll( events => events == null );
	}

	protected void OnControllerButtonPressed( object sender, ControllerInteractionEventArgs e )
	{
		// Only presses raised by VRTK_ControllerEvents are checked. The sender's GameObject is
		// where the touch and pointer components are looked up.
		if( sender is VRTK_ControllerEvents events )
		{
			if( IsControllerInteractingWithMe( events.gameObject ) == false )
			{
				OnControllerInteractedWithNotMe();
			}
		}
	}
	#endregion

	// Helper method that checks if your controller is interacting either with an onscreen UI element or on the UIButton itself
	protected bool IsControllerInteractingWithMe( GameObject controller )
	{
		// Is controller touching the UIButton (onscreen UI element or itself)
		var controllerTouch = controller.GetComponent< VRTK_InteractTouch >();
		if( controllerTouch != null )
		{
			var touchedObject = controllerTouch.GetTouchedObject();

			// If no object is touched, skip the other checks
			if( touchedObject != null )
			{
				// Is the touched object or a parent of it me?
				foreach( var button in touchedObject.GetComponentsInParent< VRTKUIButtonPressAnywhereElse >() )
					if( button == this )
						return true;
			}
		}

		// Is controller pointing at an onscreen UI element
		var pointer = controller.GetComponent< VRTK_UIPointer >();
		if( pointer != null && pointer.pointerEventData != null )
		{
			// hovered holds every UI object under the pointer. GetComponentsInParent includes the
			// object itself, so hovering any child of this object counts as interacting with it.
			var hovered = pointer.pointerEventData.hovered;

			foreach( var item in hovered )
			{
				if( item != null )
				{
					foreach( var button in item.GetComponentsInParent< VRTKUIButtonPressAnywhereElse >() )
						if( button == this )
							return true;
				}
			}
		}
		return false;
	}

	protected virtual void OnControllerInteractedWithNotMe()
	{
		ControllerInteractedWithNotMe?.Invoke();
	}

}
