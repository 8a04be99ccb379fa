// Stand-in for the Unity engine: Debug, printing to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// The context is dropped here. Unity uses it to point at the object in the editor.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
            EngineHost.Errors.Add(Convert.ToString(message));
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
            EngineHost.Errors.Add(exception.GetType().Name + ": " + exception.Message);
        }

        public static void Assert(bool condition, object message = null)
        {
            if (!condition)
                LogError("Assertion failed: " + message);
        }

        /// <summary>
        /// Draws nothing, unlike Unity.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f)
        {
        }
    }
}
