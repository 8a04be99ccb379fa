// Stand-in for the Unity engine: Input, the mouse state that the host sets (no touch screen).
using System;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    /// <summary>One finger on a touch screen.</summary>
    public struct Touch
    {
        private TouchPhase _phase;
        private Vector2 _position;
        private Vector2 _rawPosition;
        private Vector2 _deltaPosition;

        public TouchPhase phase
        {
            get { return _phase; }
        }

        public Vector2 position
        {
            get { return _position; }
        }

        public Vector2 rawPosition
        {
            get { return _rawPosition; }
        }

        public Vector2 deltaPosition
        {
            get { return _deltaPosition; }
        }
    }

    /// <summary>
    /// The mouse as the host sets it (SetMousePosition, SetMouseButton, SetMouseScrollDelta). A press or release is
    /// seen by GetMouseButtonDown / GetMouseButtonUp until the end of the current frame (or of the next frame to run,
    /// when set between frames); the scroll delta lasts just as long. There is no touch screen: touches is empty.
    /// </summary>
    public static class Input
    {
        private const int ButtonCount = 3;

        private static readonly bool[] _held = new bool[ButtonCount];
        private static readonly bool[] _down = new bool[ButtonCount];
        private static readonly bool[] _up = new bool[ButtonCount];
        private static Vector3 _mousePosition;
        private static Vector2 _scrollDelta;

        static Input()
        {
            EngineHost.FrameEnded += ForgetFrame;
        }

        // The frame's edges and scroll are forgotten once the frame has run.
        private static void ForgetFrame()
        {
            Array.Clear(_down, 0, ButtonCount);
            Array.Clear(_up, 0, ButtonCount);
            _scrollDelta = Vector2.zero;
        }

        /// <summary>The pointer in screen pixels, (0, 0) at the bottom left.</summary>
        public static Vector3 mousePosition
        {
            get { return _mousePosition; }
        }

        /// <summary>The wheel movement this frame; y is positive when rolled away from the user.</summary>
        public static Vector2 mouseScrollDelta
        {
            get { return _scrollDelta; }
        }

        public static bool touchSupported
        {
            get { return false; }
        }

        /// <summary>The fingers on the screen: always none.</summary>
        public static Touch[] touches
        {
            get { return new Touch[0]; }
        }

        /// <summary>A finger by index; there are none, so every index is out of range.</summary>
        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        /// <summary>Whether the button (0 left, 1 right, 2 middle) is held.</summary>
        public static bool GetMouseButton(int button)
        {
            return _held[CheckButton(button)];
        }

        /// <summary>Whether the button was pressed this frame.</summary>
        public static bool GetMouseButtonDown(int button)
        {
            return _down[CheckButton(button)];
        }

        /// <summary>Whether the button was released this frame.</summary>
        public static bool GetMouseButtonUp(int button)
        {
            return _up[CheckButton(button)];
        }

        private static int CheckButton(int button)
        {
            if (button < 0 || button >= ButtonCount)
                throw new ArgumentException("Invalid mouse button index.");
            return button;
        }

        // ---- For the host ----

        /// <summary>Moves the pointer to a point in screen pixels (z is kept as given, normally 0).</summary>
        public static void SetMousePosition(Vector3 position)
        {
            _mousePosition = position;
        }

        /// <summary>Presses or releases a mouse button: a change records a Down or Up edge for the current frame.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            CheckButton(button);
            if (_held[button] == pressed)
                return;
            _held[button] = pressed;
            if (pressed)
                _down[button] = true;
            else
                _up[button] = true;
        }

        /// <summary>Rolls the wheel for the current frame.</summary>
        public static void SetMouseScrollDelta(Vector2 delta)
        {
            _scrollDelta = delta;
        }
    }
}
