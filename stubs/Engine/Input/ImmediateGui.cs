// Stand-in for the Unity engine: the immediate-mode GUI (OnGUI controls), which draws nothing; the host presses a
// button of an object's OnGUI by its label, or types into the object's first text field (Press, Type).
namespace UnityEngine
{
    public static class GUI
    {
        private static GameObject _pressOn;
        private static string _pressLabel;
        private static GameObject _typeOn;
        private static string _typeText;

        /// <summary>The object whose OnGUI runs (set by the frame loop).</summary>
        internal static GameObject Current;

        /// <summary>A button: pressed once when the host pressed the label on the object whose OnGUI draws it.</summary>
        public static bool Button(Rect position, string text)
        {
            if (_pressOn == null || _pressOn != Current || _pressLabel != text)
                return false;
            _pressOn = null;
            return true;
        }

        /// <summary>A one-line text box: answers the text the host typed into the object's first one, else the text given.</summary>
        public static string TextField(Rect position, string text)
        {
            if (_typeOn == null || _typeOn != Current)
                return text;
            _typeOn = null;
            return _typeText;
        }

        // ---- For the host ----

        /// <summary>Presses the button labelled LABEL that the object's OnGUI draws in the next frame.</summary>
        public static void Press(GameObject target, string label)
        {
            _pressOn = target;
            _pressLabel = label;
        }

        /// <summary>Replaces the text of the first text field that the object's OnGUI draws in the next frame.</summary>
        public static void Type(GameObject target, string text)
        {
            _typeOn = target;
            _typeText = text;
        }

        /// <summary>After a frame's OnGUI calls: a press or typing that met no control is dropped.</summary>
        internal static void EndFrame()
        {
            _pressOn = null;
            _typeOn = null;
            Current = null;
        }

        /// <summary>A multi-line text box; nobody types, so it answers the text it was given.</summary>
        public static string TextArea(Rect position, string text)
        {
            return text;
        }
    }

    /// <summary>A GUI event (key, mouse, repaint ...); there are none here.</summary>
    public sealed class Event
    {
        private Event()
        {
        }
    }
}
