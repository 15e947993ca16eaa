using System;

namespace evmevo
{
    /// <summary>
    /// What a placement asks of its channel. Every placement with the same ChannelName shares one
    /// native instance; an empty name is replaced by a random one when the placement starts.
    /// </summary>
    [Serializable]
    public class EvmevoChannel
    {
        public string ChannelName = "";
        /// <summary>Comma separated strings that the ad service uses to match and filter creatives.</summary>
        public string ChannelTags = "";

        public bool AllowsLogos = false;
        public bool AllowsImages = true;
        public bool AllowsVideos = true;
        public bool AllowsWeb = false;
        public bool AllowsInteractive = false;
        /// <summary>Keeps the first creative served instead of rotating them.</summary>
        public bool StaticContent = false;

        public EvmevoTextureFormat TextureFormat = EvmevoTextureFormat.Auto;
        public bool GenerateMipmaps = false;

        /// <summary>The game's own clip, played when the channel is empty or nothing has played in FallbackTimeout seconds.</summary>
        public string FallbackClipPath = "";
        /// <summary>Seconds to wait for the first playback before the fallback clip plays; 0 never.</summary>
        public float FallbackTimeout = 0f;

        /// <summary>The placement's aspect ratio, handed to the native core.</summary>
        public float AspectRatio = 1f;
        public bool AllowShrinkToFit = true;
        /// <summary>A size the native core scales the media to; 0 keeps the media's own.</summary>
        public int ForcedWidth = 0;
        public int ForcedHeight = 0;

        public bool AllowAudioSupport = false;
    }
}
