using System;
using UnityEngine;

namespace Magic.Helpers
{
    /// <summary>
    /// The project's log calls, written to the engine's log.
    /// </summary>
    public static class MagicDebug
    {
        public static void DebugLog(object message)
        {
            Debug.Log(message);
        }

        public static void DebugLogError(object message)
        {
            Debug.LogError(message);
        }

        public static void DebugLogException(Exception exception)
        {
            Debug.LogException(exception);
        }
    }
}
