using System;
using UnityEngine;
using UnityEngine.Video;

namespace evmevo
{
    /// <summary>How the playing media is laid out.</summary>
    internal class ChannelInfoSetup
    {
        /// <summary>1 fits the placement to the media without distortion; 0 keeps the placement's shape.</summary>
        internal int ScaleMode;
        /// <summary>The media's width over its height.</summary>
        internal float AspectRatio;
        /// <summary>True when the native core hands over blue before red.</summary>
        internal bool ShouldSwitchRB;
        /// <summary>The share of the texture's width that holds the media.</summary>
        internal float VisibleNormWidth = 1f;
    }

    /// <summary>
    /// One native channel instance, shared by every placement with its channel name. ChannelManager
    /// fills it from the native core every frame and calls the placements through the actions.
    /// </summary>
    internal class EvmevoChannelInfo
    {
        internal Action OnCoreDisable;
        internal Action EnableRendererIfNeeded;
        internal Action ApplyMaterialWithTexture;
        internal Action ApplyShrinkToFit;
        internal Action ApplyFlips;
        internal Action ResetVisibilityStats;
        internal Action UpdateVisibilityStats;
        internal Action SetVisibilityStats;
        internal Action OnChannelEmpty;
        internal Action OnChannelImpression;
        internal Action OnPlaybackInit;
        internal Action OnPlaybackStarted;
        internal Action OnPlaybackComplete;
        internal Action OnPlaybackMaximize;

        internal int nativeId;
        internal int useCount;
        internal int visibilityCount;
        /// <summary>False for logos, which keep the placement's shape.</summary>
        internal bool sizable;
        internal bool hasPlaybackInitiated;
        internal float FallbackTimer;
        internal bool isLogo;
        /// <summary>True for content served by the ad logic, false for a fallback clip.</summary>
        internal bool isFromLogic;
        internal int mediaClass = -1;
        internal Texture2D activeTexture;
        internal VideoPlayer VideoPlayer;
        internal int playbackToken;
        internal int frameSerial;
        internal int AudioSampleRate;
        internal ChannelInfoSetup channelInfoSetup;

        /// <summary>The best figures of the channel's placements this frame.</summary>
        internal double Angle;
        internal double Visibility;
        internal double Viewability;

        /// <summary>From 0 to 1.</summary>
        internal float PlaybackFullness;
        internal float ImpressionFullness;

        internal int TotalImpressions;
        internal int TotalEmpties;

        /// <summary>The channel of the placement that created the instance.</summary>
        internal EvmevoChannel PublicData;

        internal void Resync() { EvmevoNative.TextureResync(nativeId); }

        internal void ResetTags(string tags) { EvmevoNative.TextureResetTags(nativeId, tags); }

        internal void Interact(string objectName, int button) { EvmevoNative.TextureInteract(nativeId, objectName, -1f, -1f, button); }

        internal void Interact(string objectName, Vector2 normalizedPosition, int button)
        {
            EvmevoNative.TextureInteract(nativeId, objectName, normalizedPosition.x, normalizedPosition.y, button);
        }
    }
}
