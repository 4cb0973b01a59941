// Stand-in for Unity engine: input is what the host or a test sets (held keys, touches, acceleration); nothing by default.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Space = 32,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// Keys stay held and touches stay as set until the host or a test changes them (a touch's
    /// phase does not advance by itself); EngineHost.Reset clears everything.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static Touch[] current = new Touch[0];

        public static Vector3 acceleration { get; private set; }

        public static int touchCount
        {
            get { return current.Length; }
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static Touch GetTouch(int index)
        {
            return current[index];
        }

        public static void SetKey(KeyCode key, bool down) // stand-in only
        {
            if (down) held.Add(key); else held.Remove(key);
        }

        public static void SetTouches(params Touch[] touches) // stand-in only
        {
            current = touches != null ? (Touch[])touches.Clone() : new Touch[0];
        }

        public static void SetAcceleration(Vector3 value) // stand-in only
        {
            acceleration = value;
        }

        internal static void ResetStandIn()
        {
            held.Clear();
            current = new Touch[0];
            acceleration = Vector3.zero;
        }
    }
}
