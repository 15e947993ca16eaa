using UnityEngine;

namespace evmevo
{
    /// <summary>
    /// The inspector asset that holds a channel's set-up. EvmevoAd copies it before use, so the
    /// asset itself never changes at runtime.
    /// </summary>
    public class EvmevoChannelSO : ScriptableObject
    {
        public EvmevoChannel ChannelData = new EvmevoChannel();
    }
}
