namespace evmevo
{
    /// <summary>The limits a placement must meet to count, from the native core's configuration.</summary>
    internal static class LimitsUtility
    {
        internal static float GetMaxAngle() { return EvmevoNative.ConfigGetMaxAngle(); }

        internal static float GetMinVisibility() { return EvmevoNative.ConfigGetMinVisibility(); }

        internal static float GetMinViewability() { return EvmevoNative.ConfigGetMinViewability(); }
    }
}
