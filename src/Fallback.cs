namespace evmevo
{
    /// <summary>Plays the channel's own clip in place of the ad logic's content.</summary>
    internal static class Fallback
    {
        internal static void PlayDefaultClip(EvmevoChannelInfo channelInfo)
        {
            var clipPath = channelInfo.PublicData.FallbackClipPath;

            if (!string.IsNullOrEmpty(clipPath))
            {
                EvmevoNative.TexturePlayClip(channelInfo.nativeId, clipPath);
            }
        }

        /// <summary>Plays the clip unless content from the ad logic is playing.</summary>
        internal static void PlayFallbackIfNeeded(EvmevoChannelInfo channelInfo)
        {
            if (!channelInfo.isFromLogic)
            {
                PlayDefaultClip(channelInfo);
            }
        }
    }
}
