namespace evmevo
{
    /// <summary>How the native core loads the playing media.</summary>
    internal static class MediaClass
    {
        internal const int ImageLoader = 0;
        internal const int VideoLoader = 1;
    }
}
