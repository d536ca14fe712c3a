// Stand-in for the VRTK library (stubs/VRTK): controller button and axis events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRTK
{
    public struct ControllerInteractionEventArgs
    {
        public VRTK_ControllerReference controllerReference;
    }

    public delegate void ControllerInteractionEventHandler(object sender, ControllerInteractionEventArgs e);

    /// <summary>
    /// Sits on a controller's script alias. The host (or the desktop input) presses buttons by
    /// setting the pressed fields and moves the touchpad through touchpadAxis; each Update raises
    /// the press/release and axis events for what changed since the last one.
    /// </summary>
    public class VRTK_ControllerEvents : MonoBehaviour
    {
        public enum ButtonAlias
        {
            Undefined, TriggerPress, GripPress, TouchpadPress, ButtonOnePress, ButtonTwoPress
        }

        public enum AxisType { Digital, Axis }

        public bool triggerPressed;
        public bool gripPressed;
        public bool buttonOnePressed;
        public bool buttonTwoPressed;
        public bool touchpadPressed;
        public Vector2 touchpadAxis;

        private readonly Dictionary<(ButtonAlias, bool), ControllerInteractionEventHandler> buttonEvents = new Dictionary<(ButtonAlias, bool), ControllerInteractionEventHandler>();
        private readonly Dictionary<(SDK_BaseController.ButtonTypes, AxisType), ControllerInteractionEventHandler> axisEvents = new Dictionary<(SDK_BaseController.ButtonTypes, AxisType), ControllerInteractionEventHandler>();
        private readonly bool[] lastPressed = new bool[5];
        private Vector2 lastTouchpadAxis;

        /// <summary>startEvent true: raised on press; false: raised on release.</summary>
        public void SubscribeToButtonAliasEvent(ButtonAlias givenButton, bool startEvent, ControllerInteractionEventHandler callbackMethod)
        {
            buttonEvents.TryGetValue((givenButton, startEvent), out ControllerInteractionEventHandler handlers);
            buttonEvents[(givenButton, startEvent)] = handlers + callbackMethod;
        }

        public void UnsubscribeToButtonAliasEvent(ButtonAlias givenButton, bool startEvent, ControllerInteractionEventHandler callbackMethod)
        {
            if (buttonEvents.TryGetValue((givenButton, startEvent), out ControllerInteractionEventHandler handlers))
            {
                buttonEvents[(givenButton, startEvent)] = handlers - callbackMethod;
            }
        }

        public void SubscribeToAxisAliasEvent(SDK_BaseController.ButtonTypes buttonType, AxisType axisType, ControllerInteractionEventHandler callbackMethod)
        {
            axisEvents.TryGetValue((buttonType, axisType), out ControllerInteractionEventHandler handlers);
            axisEvents[(buttonType, axisType)] = handlers + callbackMethod;
        }

        public void UnsubscribeToAxisAliasEvent(SDK_BaseController.ButtonTypes buttonType, AxisType axisType, ControllerInteractionEventHandler callbackMethod)
        {
            if (axisEvents.TryGetValue((buttonType, axisType), out ControllerInteractionEventHandler handlers))
            {
                axisEvents[(buttonType, axisType)] = handlers - callbackMethod;
            }
        }

        /// <summary>
        /// Events here come only from changes to the public pressed fields and touchpadAxis since
        /// the last Update, so something else must set them; the library's component reads the
        /// buttons from the controller itself. Of the axis events, only Touchpad with AxisType.Axis
        /// is ever raised.
        /// </summary>
        protected virtual void Update()
        {
            CheckButton(0, triggerPressed, ButtonAlias.TriggerPress);
            CheckButton(1, gripPressed, ButtonAlias.GripPress);
            CheckButton(2, buttonOnePressed, ButtonAlias.ButtonOnePress);
            CheckButton(3, buttonTwoPressed, ButtonAlias.ButtonTwoPress);
            CheckButton(4, touchpadPressed, ButtonAlias.TouchpadPress);

            if (touchpadAxis != lastTouchpadAxis)
            {
                lastTouchpadAxis = touchpadAxis;
                if (axisEvents.TryGetValue((SDK_BaseController.ButtonTypes.Touchpad, AxisType.Axis), out ControllerInteractionEventHandler handlers))
                {
                    handlers?.Invoke(this, MakeEventArgs());
                }
            }
        }

        private void CheckButton(int index, bool pressed, ButtonAlias alias)
        {
            if (lastPressed[index] == pressed)
            {
                return;
            }
            lastPressed[index] = pressed;
            if (buttonEvents.TryGetValue((alias, pressed), out ControllerInteractionEventHandler handlers))
            {
                handlers?.Invoke(this, MakeEventArgs());
            }
        }

        private ControllerInteractionEventArgs MakeEventArgs()
        {
            return new ControllerInteractionEventArgs { controllerReference = new VRTK_ControllerReference(gameObject) };
        }
    }
}
