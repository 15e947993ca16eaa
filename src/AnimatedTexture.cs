using UnityEngine;

namespace evmevo
{
    /// <summary>
    /// The older face of EvmevoAd. Its channel is built from the fields below, which are
    /// EvmevoChannel's under their older names; RawImageAnimatedTextureBase puts one on a hidden quad.
    /// </summary>
    [DisallowMultipleComponent]
    public class AnimatedTexture : EvmevoAd
    {
        public delegate void OnPlaybackStartedDelegate();
        public delegate void OnPlaybackCompletedDelegate();
        public delegate void OnPlaybackMaximizeDelegate();
        public delegate void OnPlaybackInitiatedDelegate();
        public delegate void OnPlaybackEmptyDelegate();
        public delegate void OnPlaybackMediaInfoDelegate(string filePath, int mediaClass, int width, int height);
        public delegate void CustomVisibilityScoreDelegate_t(out double visibility, out double viewability, out double angle);

        public new event OnPlaybackStartedDelegate OnPlaybackStarted;
        public event OnPlaybackCompletedDelegate OnPlaybackCompleted;
        public new event OnPlaybackMaximizeDelegate OnPlaybackMaximize;
        public event OnPlaybackInitiatedDelegate OnPlaybackInitiated;
        public event OnPlaybackEmptyDelegate OnPlaybackEmpty;
        /// <summary>Comes before OnPlaybackStarted, with the media's path, class and size.</summary>
        public event OnPlaybackMediaInfoDelegate OnPlaybackMediaInfo;

        public string channelName = "";
        public string channelTags = "";
        public bool allowsLogos = false;
        public bool allowsImages = true;
        public bool allowsVideos = true;
        public bool allowsWeb = false;
        public bool allowsInteractive = false;
        public bool staticContent = false;
        public bool shrinkToFitAspectRatio = true;
        public string defaultClip = "";
        public float fallbackTimeout = 0f;
        public bool audioSupport = false;
        public bool enablesMeshRenderer = true;
        public EvmevoTextureFormat internalTextureFormat = EvmevoTextureFormat.Auto;

        /// <summary>When set, gives the placement's visibility in place of its renderer's.</summary>
        public CustomVisibilityScoreDelegate_t customVisibilityScoreDelegate;

        /// <summary>The playing media's class: 0 image, 1 video, -1 before any.</summary>
        public int MediaClass
        {
            get { return AdBase != null && AdBase.channelInfo != null ? AdBase.channelInfo.mediaClass : -1; }
        }

        public void Interact(int button) { Interact(gameObject.name, button); }

        public void Interact(Vector2 normalizedPosition, int button) { Interact(gameObject.name, normalizedPosition, button); }

        private void Awake()
        {
            SetEvmevoChannel(new EvmevoChannel
            {
                ChannelName = channelName,
                ChannelTags = channelTags,
                AllowsLogos = allowsLogos,
                AllowsImages = allowsImages,
                AllowsVideos = allowsVideos,
                AllowsWeb = allowsWeb,
                AllowsInteractive = allowsInteractive,
                StaticContent = staticContent,
                AllowShrinkToFit = shrinkToFitAspectRatio,
                FallbackClipPath = defaultClip,
                FallbackTimeout = fallbackTimeout,
                AllowAudioSupport = audioSupport,
                TextureFormat = internalTextureFormat,
            });

            base.OnPlaybackInit += delegate { if (OnPlaybackInitiated != null) OnPlaybackInitiated(); };
            base.OnPlaybackStarted += RaisePlaybackStarted;
            base.OnPlaybackComplete += delegate { if (OnPlaybackCompleted != null) OnPlaybackCompleted(); };
            base.OnPlaybackMaximize += delegate { if (OnPlaybackMaximize != null) OnPlaybackMaximize(); };
            base.OnChannelEmpty += delegate { if (OnPlaybackEmpty != null) OnPlaybackEmpty(); };
        }

        internal override AdBase GetDerivedAdBase()
        {
            return GetComponent<MeshRenderer>() ? new ScoredMeshAd(this) : base.GetDerivedAdBase();
        }

        internal override void ApplyAdditionalSettings()
        {
            AdBase.EnableAdRender = enablesMeshRenderer;
        }

        private void RaisePlaybackStarted()
        {
            var channelInfo = AdBase.channelInfo;
            channelName = AdBase.EvmevoChannel.ChannelName;

            if (OnPlaybackMediaInfo != null)
                OnPlaybackMediaInfo(channelInfo.activeTexture.name, channelInfo.mediaClass, channelInfo.activeTexture.width, channelInfo.activeTexture.height);

            if (OnPlaybackStarted != null)
                OnPlaybackStarted();
        }

        /// <summary>A mesh placement whose visibility comes from customVisibilityScoreDelegate when it is set.</summary>
        private class ScoredMeshAd : MeshAd
        {
            private readonly AnimatedTexture _owner;

            internal ScoredMeshAd(AnimatedTexture owner) { _owner = owner; }

            internal override bool GetVisibilityState()
            {
                if (_owner.customVisibilityScoreDelegate == null) return base.GetVisibilityState();

                double visibility, viewability, angle;
                _owner.customVisibilityScoreDelegate(out visibility, out viewability, out angle);
                return visibility > 0;
            }

            internal override void ApplyVisibilityStats()
            {
                if (_owner.customVisibilityScoreDelegate == null)
                {
                    base.ApplyVisibilityStats();
                    return;
                }

                double visibility, viewability, angle;
                _owner.customVisibilityScoreDelegate(out visibility, out viewability, out angle);
                PutVisibilities(angle, visibility, viewability);
            }
        }
    }
}
