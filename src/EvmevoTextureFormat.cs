namespace evmevo
{
    /// <summary>
    /// The format the native core uploads textures in. AdBase packs the value from bit 9 of the
    /// permissions, so every value stays below 8.
    /// </summary>
    public enum EvmevoTextureFormat
    {
        Auto = 0,
        ARGB32 = 1,
        /// <summary>The smallest format; lossy, so colours may deviate.</summary>
        EvmevoMinimal = 2
    }

    internal static class TextureFormatInfo
    {
        /// <summary>
        /// Logos keep their transparency in ARGB32; every other channel takes the smallest format.
        /// Never answers Auto.
        /// </summary>
        internal static EvmevoTextureFormat GetTextureFormatAutomatically(EvmevoChannel channel)
        {
            return channel.AllowsLogos ? EvmevoTextureFormat.ARGB32 : EvmevoTextureFormat.EvmevoMinimal;
        }
    }
}
