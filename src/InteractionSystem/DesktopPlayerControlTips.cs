/*
 * Each frame, builds a rich-text list of key bindings from the input and zoom components and
 * writes it to a TextMeshPro label. The toggle key switches between a single line naming itself
 * and the full list. The zoom line appears only when a zoom component is set, enabled and bound to
 * a key.
 */
using UnityEngine;
using TMPro;
using System;

namespace InteractionSystem
{
    public class DesktopPlayerControlTips : MonoBehaviour
    {
        public KeyCode toggleControlHints = KeyCode.M;
        public DesktopPlayerInput inputSimulator;
        public DesktopPlayerZoom zoom;
        public TextMeshProUGUI hintText;

        public bool showControlHints = false;

        void Update()
        {
            if (Input.GetKeyDown(toggleControlHints))
            {
                // Flipped before UpdateHints in the same frame, so the label changes on the frame
                // the key is pressed.
                showControlHints = !showControlHints;
            }

            UpdateHints();
        }

        protected virtual void UpdateHints()
        {
            string controlScheme = "";
            // Wraps a key's enum name in TextMeshPro bold tags, e.g. KeyCode.M gives "<b>M</b>".
            Func<KeyCode, string> k = (KeyCode key) =>
            {
                return "<b>" + key.ToString() + "</b>";
            };

            controlScheme += "Toggle Control Hints: " + k(toggleControlHints) + "\n\n";

            if (showControlHints)
            {
                controlScheme += "Toggle Mouse Lock: " + k(inputSimulator.toggleMouseLock) + "\n\n";


                // Joins the four enum names with no separator, e.g. W, A, S, D give "WASD".
                string moveKeys = inputSimulator.moveForward.ToString() + inputSimulator.moveLeft.ToString() + inputSimulator.moveBackward.ToString() + inputSimulator.moveRight.ToString();
                controlScheme += "Move Player: <b>" + moveKeys + "</b>\n";
                controlScheme += "Sprint Modifier: (" + k(inputSimulator.sprint) + ")\n\n";

                controlScheme += "Touchpad: " + k(inputSimulator.touchpadAlias) + "\n";
                controlScheme += "Grip: " + k(inputSimulator.gripAlias) + "\n";
                controlScheme += "Trigger: " + k(inputSimulator.triggerAlias) + "\n";
                controlScheme += "Button One: " + k(inputSimulator.buttonOneAlias) + "\n";
                controlScheme += "Button Two: " + k(inputSimulator.buttonTwoAlias) + "\n";

                if (zoom != null && zoom.enabled && zoom.toggleZoomKey != KeyCode.None)
                {
                    controlScheme += "\nToggle Zoom: " + k(zoom.toggleZoomKey) + "\n";
                }
            }

            // TrimEnd with an empty char array trims whitespace, so the trailing "\n" or "\n\n" of
            // the last line is dropped.
            hintText.text = controlScheme.TrimEnd(new char[0] { });
        }
    }
}
