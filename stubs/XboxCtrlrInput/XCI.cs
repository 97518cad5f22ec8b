// Stand-in for the XboxCtrlrInput plugin (not its code): four pads whose buttons and sticks the host sets by hand,
// with the same frame edges as the keyboard, and whose motor values the host can read.
using System.Collections.Generic;
using UnityEngine;

namespace XboxCtrlrInput
{
    public enum XboxController
    {
        First = 1,
        Second,
        Third,
        Fourth
    }

    public enum XboxButton
    {
        A,
        B,
        Start
    }

    public enum XboxAxis
    {
        LeftStickX,
        LeftStickY,
        RightStickX,
        RightStickY
    }

    public static class XCI
    {
        static Switches<(XboxController, XboxButton)> buttons;
        static Dictionary<(XboxController, XboxAxis), float> axes;
        static Dictionary<XboxController, (float left, float right)> motors;

        static XCI()
        {
            Reset();
        }

        internal static void Reset()
        {
            buttons = new Switches<(XboxController, XboxButton)>();
            axes = new Dictionary<(XboxController, XboxAxis), float>();
            motors = new Dictionary<XboxController, (float left, float right)>();
        }

        // the host's part
        public static void SetButton(XboxController controller, XboxButton button, bool down)
        {
            buttons.Set((controller, button), down);
        }

        public static void SetAxis(XboxController controller, XboxAxis axis, float value)
        {
            axes[(controller, axis)] = value;
        }

        public static (float left, float right) GetVibration(XboxController controller) => motors.GetValueOrDefault(controller);

        public static bool GetButton(XboxButton button, XboxController controller) => buttons.Held((controller, button));
        public static bool GetButtonDown(XboxButton button, XboxController controller) => buttons.Pressed((controller, button));
        public static bool GetButtonUp(XboxButton button, XboxController controller) => buttons.Released((controller, button));
        public static float GetAxis(XboxAxis axis, XboxController controller) => axes.GetValueOrDefault((controller, axis));

        public static void SetVibration(XboxController controller, float leftMotor, float rightMotor)
        {
            motors[controller] = (leftMotor, rightMotor);
        }
    }
}
