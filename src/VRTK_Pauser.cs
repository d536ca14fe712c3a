using UnityEngine;
using VRTK;

/// <summary>
/// Enables or disables simulated or desktop input and the controllers' scripts together, through
/// one pause flag.
/// </summary>
public static class VRTK_Pauser
{
	public static void PauseInput(bool pause)
	{
		VRTK_SDKSetup setup = VRTK_SDKManager.GetLoadedSDKSetup();
		if ( setup != null )
		{
			// Only the simulator and desktop player setups have their own input component to
			// toggle; other setups rely on the controller scripts alone.
			if ( setup.systemSDKInfo.type == typeof(SDK_SimSystem) )
			{
				if ( setup.gameObject.scene.isLoaded )
				{
					setup.gameObject.GetComponentInChildren<SDK_InputSimulator>().enabled = !pause;
				}
			}
			else if ( setup.systemSDKInfo.type == typeof(SDK_DesktopPlayerSystem) )
			{
				if ( setup.gameObject.scene.isLoaded )
				{
					setup.gameObject.GetComponentInChildren<InteractionSystem.DesktopPlayerInput>().enabled = !pause;
				}
			}
		}

		PauseControllerInput(VRTK_SDKManager.instance.scriptAliasLeftController, pause);
		PauseControllerInput(VRTK_SDKManager.instance.scriptAliasRightController, pause);
	}

	public static void PauseControllerInput(GameObject controller, bool pause)
	{
		if ( controller != null )
		{
			if ( controller.scene.isLoaded )
			{
				// Every MonoBehaviour on the controller alias is set to the same state, so
				// resuming also enables scripts that were disabled beforehand.
				foreach ( MonoBehaviour mono in controller.GetComponents<MonoBehaviour>() )
				{
					if ( mono != null )
					{
						mono.enabled = !pause;
					}
				}
			}
		}
	}
}
