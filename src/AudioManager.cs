using UnityEngine;

namespace evmevo
{
    /// <summary>Plays the served video's sound through an AudioSource on the placement.</summary>
    internal static class AudioManager
    {
        /// <summary>The engine's output rate when audio is allowed, else 0, which tells the native core to keep no sound.</summary>
        internal static int GetCurrentSampleRate(bool allowAudio)
        {
            return allowAudio ? AudioSettings.outputSampleRate : 0;
        }

        /// <summary>Adds an AudioSource where there is none, spatial for 3D placements and 2D for UI, and plays it.</summary>
        internal static void AttachSourceToObject(GameObject target, bool spatial)
        {
            var source = target.GetComponent<AudioSource>();
            if (source == null)
            {
                source = target.AddComponent<AudioSource>();
                source.spatialBlend = spatial ? 1f : 0f;
            }
            source.Play();
        }

        internal static void FillAudioBuffers(float[] data, int channels, EvmevoChannelInfo channelInfo)
        {
            EvmevoNative.TextureFillAudio(channelInfo.nativeId, data, channels);
        }
    }
}
