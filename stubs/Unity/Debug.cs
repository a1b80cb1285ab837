// Stand-in for the engine's Debug: each message is one line on standard output.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void LogException(Exception exception)
        {
            var frame = exception.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            Console.WriteLine($"Exception: {exception.GetType().Name}: {exception.Message} {frame}");
        }

        /// <summary>
        /// DrawRay draws nothing here; Unity shows the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 direction, Color color)
        {
        }
    }
}
