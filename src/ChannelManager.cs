using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace evmevo
{
    /// <summary>
    /// Keeps one EvmevoChannelInfo per native instance and counts the placements that use it. Every
    /// frame it hands the channels' best visibility figures to the native core and turns what the
    /// native core reports into the channels' state and callbacks.
    /// </summary>
    internal static class ChannelManager
    {
        private static readonly Dictionary<int, EvmevoChannelInfo> _channels = new Dictionary<int, EvmevoChannelInfo>();

        internal static EvmevoChannelInfo CreateOrGet(int nativeId, EvmevoChannel channel, bool sizable)
        {
            EvmevoChannelInfo channelInfo;
            if (!_channels.TryGetValue(nativeId, out channelInfo))
            {
                channelInfo = new EvmevoChannelInfo { nativeId = nativeId, PublicData = channel, sizable = sizable };
                _channels[nativeId] = channelInfo;
            }
            channelInfo.useCount++;
            return channelInfo;
        }

        /// <summary>Takes one use away; the last one destroys the native instance.</summary>
        internal static void DestroyTextureInstance(EvmevoChannelInfo channelInfo)
        {
            channelInfo.useCount--;
            if (channelInfo.useCount <= 0)
            {
                _channels.Remove(channelInfo.nativeId);
                EvmevoNative.TextureDestroyInstance(channelInfo.nativeId);
            }
        }

        internal static void DisableAll()
        {
            foreach (var channelInfo in _channels.Values.ToList()) Raise(channelInfo.OnCoreDisable);
        }

        internal static void Update(float deltaTime)
        {
            var channels = _channels.Values.ToList();
            foreach (var channelInfo in channels)
            {
                // Each frame starts from the worst figures, and every placement then offers its own.
                channelInfo.Angle = 180;
                channelInfo.Visibility = 0;
                channelInfo.Viewability = 0;
                Raise(channelInfo.UpdateVisibilityStats);
                Raise(channelInfo.SetVisibilityStats);
                EvmevoNative.TextureSetVisibilityStats(channelInfo.nativeId, channelInfo.Angle, channelInfo.Visibility, channelInfo.Viewability);
            }

            EvmevoNative.Update(deltaTime);

            foreach (var channelInfo in channels)
            {
                if (_channels.ContainsKey(channelInfo.nativeId)) ReadNativeState(channelInfo, deltaTime);
            }
        }

        private static void ReadNativeState(EvmevoChannelInfo channelInfo, float deltaTime)
        {
            var id = channelInfo.nativeId;
            Texture2D newTexture = null;

            for (var e = EvmevoNative.TexturePollEvent(id); e != EvmevoNative.EventNone; e = EvmevoNative.TexturePollEvent(id))
            {
                switch (e)
                {
                    case EvmevoNative.EventPlaybackInit:
                        int mediaClass, width, height, token;
                        bool fromLogic;
                        string path;
                        EvmevoNative.TextureGetMedia(id, out mediaClass, out width, out height, out fromLogic, out token, out path);
                        channelInfo.hasPlaybackInitiated = true;
                        channelInfo.mediaClass = mediaClass;
                        channelInfo.isFromLogic = fromLogic;
                        channelInfo.playbackToken = token;
                        channelInfo.channelInfoSetup = new ChannelInfoSetup
                        {
                            ScaleMode = channelInfo.sizable && channelInfo.PublicData.AllowShrinkToFit ? 1 : 0,
                            AspectRatio = (float)width / height,
                        };
                        newTexture = new Texture2D(width, height, TextureFormat.RGBA32, channelInfo.PublicData.GenerateMipmaps) { name = path };
                        Raise(channelInfo.OnPlaybackInit);
                        break;
                    case EvmevoNative.EventImpression:
                        channelInfo.TotalImpressions++;
                        Raise(channelInfo.OnChannelImpression);
                        break;
                    case EvmevoNative.EventEmpty:
                        channelInfo.TotalEmpties++;
                        Raise(channelInfo.OnChannelEmpty);
                        break;
                    case EvmevoNative.EventComplete:
                        Raise(channelInfo.OnPlaybackComplete);
                        break;
                    case EvmevoNative.EventMaximize:
                        Raise(channelInfo.OnPlaybackMaximize);
                        break;
                }
            }

            var texture = newTexture != null ? newTexture : channelInfo.activeTexture;
            var pixels = EvmevoNative.TextureGetFrame(id, ref channelInfo.frameSerial);
            if (pixels != null && texture != null)
            {
                texture.LoadRawTextureData(pixels);
                texture.Apply();
            }

            if (newTexture != null)
            {
                if (channelInfo.activeTexture != null) Object.Destroy(channelInfo.activeTexture);
                channelInfo.activeTexture = newTexture;

                Raise(channelInfo.ApplyMaterialWithTexture);
                Raise(channelInfo.ApplyShrinkToFit);
                Raise(channelInfo.ApplyFlips);
                Raise(channelInfo.EnableRendererIfNeeded);
                Raise(channelInfo.ResetVisibilityStats);
                Raise(channelInfo.OnPlaybackStarted);
            }

            channelInfo.PlaybackFullness = EvmevoNative.TextureGetPlaybackFullness(id);
            channelInfo.ImpressionFullness = EvmevoNative.TextureGetImpressionFullness(id);

            // The fallback timer runs only while nothing has played; 0 means it never runs out.
            if (!channelInfo.hasPlaybackInitiated && channelInfo.FallbackTimer > 0)
            {
                channelInfo.FallbackTimer -= deltaTime;
                if (channelInfo.FallbackTimer <= 0) Fallback.PlayDefaultClip(channelInfo);
            }
        }

        private static void Raise(System.Action action)
        {
            if (action != null) action();
        }
    }
}
