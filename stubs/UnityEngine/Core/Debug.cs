// Stand-in for the Unity engine (UnityEngine.Debug): the log goes to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string level, object message)
        {
            Console.Out.WriteLine(level + (message == null ? "Null" : message.ToString()));
        }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }

        public static void LogException(Exception exception)
        {
            EngineLoop.exceptions.Add(exception);
            Write("Exception: ", exception);
        }

        /// <summary>
        /// These draw nothing here; Unity draws them in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }
}
