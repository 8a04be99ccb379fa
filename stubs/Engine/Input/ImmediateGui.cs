// Stand-in for the Unity engine: the immediate-mode GUI (OnGUI controls), which draws nothing and is never clicked.
namespace UnityEngine
{
    public static class GUI
    {
        /// <summary>A button; never pressed here.</summary>
        public static bool Button(Rect position, string text)
        {
            return false;
        }

        /// <summary>A one-line text box; nobody types, so it answers the text it was given.</summary>
        public static string TextField(Rect position, string text)
        {
            return text;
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
