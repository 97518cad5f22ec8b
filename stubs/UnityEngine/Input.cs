// Stand-in for the Unity engine (not Unity's code): a keyboard and mouse device that the host sets by hand.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        A,
        D,
        S,
        W,
        Return,
        Escape,
        LeftShift,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        Mouse0
    }

    // buttons held, with the frame each last changed in: a change set between frames belongs to the next one
    internal class Switches<T>
    {
        Dictionary<T, bool> held = new Dictionary<T, bool>();
        Dictionary<T, int> changedInFrame = new Dictionary<T, int>();

        public void Set(T button, bool down)
        {
            if (Held(button) != down)
            {
                held[button] = down;
                changedInFrame[button] = Time.frameCount + 1;
            }
        }

        public bool Held(T button) => held.GetValueOrDefault(button);
        public bool Pressed(T button) => Held(button) && changedInFrame[button] == Time.frameCount;
        public bool Released(T button) => !Held(button) && changedInFrame.GetValueOrDefault(button, -1) == Time.frameCount;
    }

    public static class Input
    {
        internal static Switches<KeyCode> keys = new Switches<KeyCode>();

        public static Vector3 mousePosition;

        // the host's part: a key, or the mouse button Mouse0 + n, goes down or up
        public static void SetKey(KeyCode key, bool down)
        {
            keys.Set(key, down);
        }

        public static bool GetKey(KeyCode key) => keys.Held(key);
        public static bool GetKeyDown(KeyCode key) => keys.Pressed(key);
        public static bool GetKeyUp(KeyCode key) => keys.Released(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
    }
}
