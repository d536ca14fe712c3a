// Stand-in for the VRTK library (stubs/VRTK): SDK manager, setups, device lookup, shared helpers.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace VRTK
{
    /// <summary>Marks an SDK class with its display name and the identifiers it answers to.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class SDK_DescriptionAttribute : Attribute
    {
        /// <summary>
        /// The arguments are dropped here, unlike the library's attribute, which stores them.
        /// </summary>
        public SDK_DescriptionAttribute(string prettyName, string[] identifiers = null) { }
    }

    public abstract class SDK_BaseSystem
    {
        public abstract bool IsDisplayOnDesktop();
        public abstract bool ShouldAppRenderWithLowResources();
        public abstract void ForceInterleavedReprojectionOn(bool force);
    }

    [SDK_Description("Simulator", identifiers: new[] { "Simulator" })]
    public class SDK_SimSystem : SDK_BaseSystem
    {
        public override bool IsDisplayOnDesktop() { return true; }
        public override bool ShouldAppRenderWithLowResources() { return false; }
        public override void ForceInterleavedReprojectionOn(bool force) { }
    }

    /// <summary>The keyboard and mouse driver of the simulator setup; pausing disables it.</summary>
    public class SDK_InputSimulator : MonoBehaviour
    {
    }

    public abstract class SDK_BaseController
    {
        public enum ControllerHand { None, Left, Right }
        public enum ButtonTypes { ButtonOne, Touchpad }
    }

    public abstract class SDK_BaseHeadset
    {
        public enum HeadsetType { Undefined, Simulator, HTCVive }
    }

    /// <summary>Names the system SDK class of a setup.</summary>
    [Serializable]
    public class VRTK_SDKInfo
    {
        public Type type;
    }

    /// <summary>One SDK setup: the system it uses and the tracked objects it provides.</summary>
    public class VRTK_SDKSetup : MonoBehaviour
    {
        public VRTK_SDKInfo systemSDKInfo = new VRTK_SDKInfo();
        public SDK_BaseHeadset.HeadsetType headsetType = SDK_BaseHeadset.HeadsetType.Undefined;
        public GameObject actualBoundaries;
        public GameObject actualHeadset;
        public GameObject actualLeftController;
        public GameObject actualRightController;

        /// <summary>The headset's camera, on the headset object or one of its children.</summary>
        public Camera HeadsetCamera
        {
            get { return actualHeadset != null ? actualHeadset.GetComponentInChildren<Camera>(true) : null; }
        }
    }

    public class LoadedSetupChangeEventArgs : EventArgs
    {
        public VRTK_SDKSetup currentSetup;
    }

    public delegate void LoadedSetupChangeEventHandler(VRTK_SDKManager sender, LoadedSetupChangeEventArgs e);

    /// <summary>
    /// Holds the script aliases and the loaded setup. The host loads and unloads setups; behaviours
    /// registered for toggling are enabled only while a setup is loaded.
    /// </summary>
    public class VRTK_SDKManager : MonoBehaviour
    {
        private static VRTK_SDKManager current;

        /// <summary>The manager of the scene: set in Awake, cleared in OnDestroy (found in the scene if not awake yet).</summary>
        public static VRTK_SDKManager instance
        {
            get
            {
                if (current == null)
                {
                    current = FindObjectOfType<VRTK_SDKManager>();
                }
                return current;
            }
        }

        public GameObject scriptAliasLeftController;
        public GameObject scriptAliasRightController;

        public event LoadedSetupChangeEventHandler LoadedSetupChanged;

        public VRTK_SDKSetup loadedSetup { get; private set; }

        private readonly List<Behaviour> behavioursToToggle = new List<Behaviour>();

        protected virtual void Awake()
        {
            if (current == null)
            {
                current = this;
            }
        }

        protected virtual void OnDestroy()
        {
            if (current == this)
            {
                current = null;
            }
        }

        public static VRTK_SDKSetup GetLoadedSDKSetup()
        {
            VRTK_SDKManager manager = instance;
            return manager != null && manager.loadedSetup != null ? manager.loadedSetup : null;
        }

        public static void AttemptAddBehaviourToToggleOnLoadedSetupChange(Behaviour behaviour)
        {
            if (instance != null)
            {
                instance.AddBehaviourToToggleOnLoadedSetupChange(behaviour);
            }
        }

        public static void AttemptRemoveBehaviourToToggleOnLoadedSetupChange(Behaviour behaviour)
        {
            if (instance != null)
            {
                instance.RemoveBehaviourToToggleOnLoadedSetupChange(behaviour);
            }
        }

        /// <summary>Registers the behaviour and disables it at once while no setup is loaded.</summary>
        public void AddBehaviourToToggleOnLoadedSetupChange(Behaviour behaviour)
        {
            if (!behavioursToToggle.Contains(behaviour))
            {
                behavioursToToggle.Add(behaviour);
            }
            if (GetLoadedSDKSetup() == null && behaviour.enabled)
            {
                behaviour.enabled = false;
            }
        }

        public void RemoveBehaviourToToggleOnLoadedSetupChange(Behaviour behaviour)
        {
            behavioursToToggle.Remove(behaviour);
        }

        /// <summary>
        /// Host API: unloads the current setup (deactivating its object), activates the new one,
        /// enables the registered behaviours and raises LoadedSetupChanged.
        /// </summary>
        public void LoadSDKSetup(VRTK_SDKSetup setup)
        {
            // Setups load only through this host call in this stub; the library's manager can also
            // choose and load a setup by itself.
            VRTK_SDKSetup previous = loadedSetup;
            if (previous == setup)
            {
                return;
            }
            if (previous != null && previous.gameObject.activeSelf)
            {
                previous.gameObject.SetActive(false);
            }
            loadedSetup = setup;
            if (setup != null && !setup.gameObject.activeSelf)
            {
                setup.gameObject.SetActive(true);
            }
            foreach (Behaviour behaviour in new List<Behaviour>(behavioursToToggle))
            {
                if (behaviour != null)
                {
                    behaviour.enabled = setup != null;
                }
            }
            // The event carries only the new setup here; the library's arguments also give the
            // previous setup and any error message.
            LoadedSetupChanged?.Invoke(this, new LoadedSetupChangeEventArgs { currentSetup = setup });
        }

        /// <summary>Host API: unloads the current setup, disabling the registered behaviours.</summary>
        public void UnloadSDKSetup()
        {
            LoadSDKSetup(null);
        }
    }

    public static class VRTK_SDK_Bridge
    {
        /// <summary>The loaded setup's headset camera transform, null when none is loaded.</summary>
        public static Transform GetHeadsetCamera()
        {
            VRTK_SDKSetup setup = VRTK_SDKManager.GetLoadedSDKSetup();
            Camera camera = setup != null ? setup.HeadsetCamera : null;
            return camera != null ? camera.transform : null;
        }
    }

    /// <summary>A controller as seen from its script alias.</summary>
    public class VRTK_ControllerReference
    {
        public readonly SDK_BaseController.ControllerHand hand;
        public readonly GameObject scriptAlias;

        public VRTK_ControllerReference(GameObject controller)
        {
            hand = VRTK_DeviceFinder.GetControllerHand(controller);
            bool left = hand == SDK_BaseController.ControllerHand.Left;
            bool right = hand == SDK_BaseController.ControllerHand.Right;
            GameObject alias = left ? VRTK_DeviceFinder.GetControllerLeftHand(false) : right ? VRTK_DeviceFinder.GetControllerRightHand(false) : null;
            scriptAlias = alias != null ? alias : controller;
        }
    }

    public static class VRTK_DeviceFinder
    {
        public enum Devices { Headset, LeftController, RightController }

        public static GameObject GetControllerLeftHand(bool actual = false) => GetController(actual, true);

        public static GameObject GetControllerRightHand(bool actual = false) => GetController(actual, false);

        private static GameObject GetController(bool actual, bool left)
        {
            GameObject found;
            if (actual)
            {
                VRTK_SDKSetup setup = VRTK_SDKManager.GetLoadedSDKSetup();
                found = setup == null ? null : left ? setup.actualLeftController : setup.actualRightController;
            }
            else
            {
                VRTK_SDKManager manager = VRTK_SDKManager.instance;
                found = manager == null ? null : left ? manager.scriptAliasLeftController : manager.scriptAliasRightController;
            }
            return found != null ? found : null;
        }

        /// <summary>The loaded setup's object for the device, null when none is loaded.</summary>
        public static Transform DeviceTransform(Devices device)
        {
            VRTK_SDKSetup setup = VRTK_SDKManager.GetLoadedSDKSetup();
            if (setup == null)
            {
                return null;
            }
            GameObject obj = device == Devices.Headset ? setup.actualHeadset : device == Devices.LeftController ? setup.actualLeftController : setup.actualRightController;
            return obj != null ? obj.transform : null;
        }

        public static Transform HeadsetCamera() => VRTK_SDK_Bridge.GetHeadsetCamera();

        public static Transform PlayAreaTransform()
        {
            VRTK_SDKSetup setup = VRTK_SDKManager.GetLoadedSDKSetup();
            return setup != null && setup.actualBoundaries != null ? setup.actualBoundaries.transform : null;
        }

        /// <summary>Left or Right for a hand's script alias or actual object or anything under them.</summary>
        public static SDK_BaseController.ControllerHand GetControllerHand(GameObject controller)
        {
            if (controller == null)
            {
                return SDK_BaseController.ControllerHand.None;
            }
            if (IsUnder(controller, GetControllerLeftHand(false)) || IsUnder(controller, GetControllerLeftHand(true)))
            {
                return SDK_BaseController.ControllerHand.Left;
            }
            if (IsUnder(controller, GetControllerRightHand(false)) || IsUnder(controller, GetControllerRightHand(true)))
            {
                return SDK_BaseController.ControllerHand.Right;
            }
            return SDK_BaseController.ControllerHand.None;
        }

        public static SDK_BaseHeadset.HeadsetType GetHeadsetType()
        {
            VRTK_SDKSetup setup = VRTK_SDKManager.GetLoadedSDKSetup();
            return setup != null ? setup.headsetType : SDK_BaseHeadset.HeadsetType.Undefined;
        }

        private static bool IsUnder(GameObject obj, GameObject root)
        {
            if (root == null)
            {
                return false;
            }
            for (Transform t = obj.transform; t != null; t = t.parent)
            {
                if (t == root.transform)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public static class VRTK_SharedMethods
    {
        /// <summary>
        /// The first T on any scene object, active or not (never on assets); only the active scene
        /// unless searchAllScenes.
        /// </summary>
        public static T FindEvenInactiveComponent<T>(bool searchAllScenes = false) where T : Component
        {
            Scene active = SceneManager.GetActiveScene();
            foreach (T component in UnityEngine.Object.FindObjectsOfType<T>(true))
            {
                if (searchAllScenes || component.gameObject.scene == active)
                {
                    return component;
                }
            }
            return null;
        }
    }

    public static class VRTK_Logger
    {
        public enum CommonMessageKeys { REQUIRED_COMPONENT_MISSING_FROM_GAMEOBJECT }

        private static readonly Dictionary<CommonMessageKeys, string> messages = new Dictionary<CommonMessageKeys, string>
        {
            { CommonMessageKeys.REQUIRED_COMPONENT_MISSING_FROM_GAMEOBJECT, "{0} needs a {1} component on {2} GameObject{3}." },
        };

        public static string GetCommonMessage(CommonMessageKeys key, params object[] parameters)
        {
            return string.Format(messages[key], parameters);
        }

        public static void Error(string message)
        {
            Debug.LogError(message);
        }
    }

    public struct BodyPhysicsEventArgs
    {
        public GameObject target;
    }

    public delegate void BodyPhysicsEventHandler(object sender, BodyPhysicsEventArgs e);
}
