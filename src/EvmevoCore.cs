using System;
using UnityEngine;

namespace evmevo
{
    public enum SDKState
    {
        INIT,
        RUNNING,
        PAUSED,
        Stopped
    }

    /// <summary>
    /// The core's engine object, made by SDK.InitializeAsync. Its Update runs the native core and
    /// the channels every frame.
    /// </summary>
    [DisallowMultipleComponent]
    public class EvmevoCore : MonoBehaviour
    {
        public static SDKState State { get; internal set; }

        internal static bool IsUsingUnityImageLoader = false;
        internal static bool IsUsingUnityTextureUploader = false;

        /// <summary>A configuration error of the native core, such as a corrupted configuration.</summary>
        public static event Action<string> OnConfigError;

        private void Update()
        {
            if (!EvmevoNative.IsEnabled)
            {
                // Every placement restores its art now, and comes back by itself once the native
                // core runs again.
                if (State != SDKState.Stopped)
                {
                    State = SDKState.Stopped;
                    ChannelManager.DisableAll();
                }
                return;
            }

            if (!EvmevoNative.IsReady) return;
            if (State == SDKState.INIT || State == SDKState.Stopped) State = SDKState.RUNNING;
            if (State == SDKState.PAUSED) return;

            for (var error = EvmevoNative.PollConfigError(); error != null; error = EvmevoNative.PollConfigError())
            {
                EvmevoDebug.LogError(error);
                if (OnConfigError != null) OnConfigError(error);
            }

            ChannelManager.Update(Time.deltaTime);
        }

        private void OnApplicationPause(bool paused)
        {
            if (paused && State == SDKState.RUNNING) State = SDKState.PAUSED;
            else if (!paused && State == SDKState.PAUSED) State = SDKState.RUNNING;
        }
    }

    public static class SDK
    {
        /// <summary>
        /// Starts the native core and the core's engine object. EvmevoCore.State leaves INIT once the
        /// native core is ready, and placements initialize after that.
        /// </summary>
        public static void InitializeAsync()
        {
            EvmevoCore.State = SDKState.INIT;
            EvmevoNative.Initialize();
            new GameObject("EvmevoCore", typeof(EvmevoCore));
        }
    }
}
