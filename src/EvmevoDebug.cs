using UnityEngine;

namespace evmevo
{
    /// <summary>The plug-in's log, marked as Evmevo's.</summary>
    internal static class EvmevoDebug
    {
        internal static void LogError(string message, Object context = null) { Debug.LogError("[Evmevo] " + message, context); }

        internal static void LogWarning(string message, Object context = null) { Debug.LogWarning("[Evmevo] " + message, context); }
    }
}
