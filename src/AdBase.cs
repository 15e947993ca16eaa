/*
 * Binds one on-screen entity to a native ad channel and keeps the entity's texture, flips, scale
 * and visibility in step with that channel. Initialize validates the entity and records its
 * original renderer, material, texture, scale and flip state through abstract hooks. It then
 * creates or reuses a channel from a permission bitmask and subscribes to the channel's callbacks.
 * UnInitialize unsubscribes, restores the recorded originals and releases the channel. Visibility
 * is reference-counted on the channel, and each instance offers its own stats to a best-of
 * comparison stored there. After the core disables the channel, Tick re-runs Initialize once the
 * core is no longer stopped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace evmevo
{
    internal abstract class AdBase
    {
    #region PUBLIC

        // PUBLIC DELEGATES
        public event Action OnPlaybackInit;
        /// <summary>
        /// The public events are raised by Trigger helpers that are subscribed to the matching
        /// channel events in RegisterForChannelEvents. When nothing is subscribed, the helpers skip
        /// the call.
        /// </summary>
        public event Action OnPlaybackStarted;
        public event Action OnPlaybackMaximize;
        public event Action OnPlaybackComplete;
        /// <summary>
        /// Raised together with OnPlacementEmptyEvent, which counts the empty playback and starts
        /// the default clip.
        /// </summary>
        public event Action OnChannelEmpty;
        public event Action OnChannelImpression;

        // PUBLIC GETTERS

        /// <summary>
        /// The Visibility in Angle-Units (works best when combined with ViewPercentage for game logic).
        /// </summary>
        public double Angle { get; private set; }

        /// <summary>
        /// The visibility in total (Angle * ViewPercentage) (works best when combined with ViewPercentage for game logic).
        /// </summary>
        public double Visibility { get; private set; }

        /// <summary>
        /// The Viewability in Percent (Best visibility in Viewability-Units).
        /// </summary>
        public double Viewability { get; private set; }

        /// <summary>
        /// This is the amount of empty media played (no placements, only publisher's assets).
        /// </summary>
        public int Empties { get; private set; }

        /// <summary>
        /// This is the amount of placements served to the entity.
        /// </summary>
        public int Impressions { get; private set; }

        /// <summary>
        /// Tells if the Animated Texture has been properly initialized and if all informed arguments are valid.
        /// This can only be true AFTER the core has already been started and configured (SDK.InitializeAsync must be called), and properties have been set.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// This is the fullness rate in percents from 0 to 100 of the placement active content playback (0 means the playback just started, 99 means the playback ended).
        /// </summary>
        public float PlaybackFullness { get; private set; }

        /// <summary>
        /// This is the fullness rate in percents from 0 to 100 of the impression, such as countdown impressions (0 means the impression just started, 99 means the impression ended).
        /// </summary>
        public float ImpressionFullness { get; private set; }

        /// <summary>
        /// Indicates if the placement is flipped horizontally.
        /// </summary>
        public bool FlipX { get; private set; }

        /// <summary>
        /// Indicates if the placement is flipped vertically.
        /// </summary>
        public bool FlipY { get; private set; }
    #endregion

	// INTERNAL VARIABLES
        internal EvmevoChannelInfo channelInfo = null;

        /// <summary>
        /// Sets permission bit 64, and makes RawImageAd apply flips through the shader material
        /// instead of the UV rect.
        /// </summary>
        internal bool _usingEvmevoShader = false;
        internal Material _originalMaterial = null;

        /// <summary>
        /// Captured by DetectRenderer. When it is false and EnableAdRender is true, an empty
        /// channel disables the renderer again.
        /// </summary>
        internal bool rendererInitiallyEnabled = false;

        internal Vector3[] corners = null;
        internal Vector3 _originalLossyScale = Vector3.zero;

	    /// <summary>
	    /// GetInterferingColliders returns this same list object, so callers see it and can change
	    /// it directly.
	    /// </summary>
	    internal List<GameObject> interferingObjects = new List<GameObject>();


	// PUBLIC VARIABLES
	    public object Entity = null;

        /// <summary>
        /// Configuration read throughout Initialize. ValidateChannelName and ValidateTextureFormat
        /// write their results back into it.
        /// </summary>
        public EvmevoChannel EvmevoChannel = null;
        /// <summary>
        /// Passed to SetRendererEnableState whenever the channel asks to enable the renderer, so
        /// false actively keeps the renderer disabled.
        /// </summary>
        public bool EnableAdRender = true;
        /// <summary>
        /// ~0x4 sets every bit except bit 2, so every layer except layer index 2 is included.
        /// </summary>
        public LayerMask RaycastLayerMask = ~0x4;

        public static bool ShowRaycastDebug = false;

    // PRIVATE VARIABLES
        private static System.Random _randomSeed = new System.Random();

        /// <summary>
        /// Optional callbacks read on every ApplyFlipsBase call. When a callback is unset, that
        /// axis is not flipped.
        /// </summary>
        private System.Func<bool> _customFlipXGetter;
        private System.Func<bool> _customFlipYGetter;


        /// <summary>
        /// Last visibility state reported for this instance. UpdateVisibilityStats calls
        /// OnBecameVisible or OnBecameInvisible only when this value changes, which keeps the
        /// channel's shared counter balanced.
        /// </summary>
        private bool _isVisible = false;
        /// <summary>
        /// Set only when ValidateChannelName generated the name, and reported as permission bit
        /// 128.
        /// </summary>
        private bool _randomChannelName = false;
        /// <summary>
        /// Set by OnCoreDisable so that Tick knows to re-run Initialize once the core is running
        /// again.
        /// </summary>
        private bool _coreDisableDuringRuntime = false;

    // ABSTRACT METHODS

        internal abstract bool ValidateEntity();
        /// <summary>
        /// Entity-specific hooks. ValidateEntity resolves Entity, Detect* record the original state
        /// before anything changes, Apply* push the channel state onto the entity, and Restore* put
        /// the recorded state back during UnInitialize.
        /// </summary>
        internal abstract void LoadUniqueReferences();
        internal abstract void UnLoadUniqueReferences();
        internal abstract void ApplyFlips();
        internal abstract void ApplyTexture();
        internal abstract void ApplyShrinkToFit();
        internal abstract void ApplyVisibilityStats();
        internal abstract bool GetLogoState();
        internal abstract bool GetVisibilityState();
        internal abstract void SetAudioSource();
        internal abstract void SetRendererEnableState(bool enable);
        internal abstract void DetectRenderer();
        internal abstract void SetPhysicsObject();
        internal abstract void DetectMaterial();
        internal abstract void DetectTexture();
        internal abstract void DetectScale();
        internal abstract void DetectFlips();
        internal abstract void DetectCorners();
        internal abstract void RestoreScale();
        internal abstract void RestoreFlips();
        internal abstract void RestoreTexture();

    // INTERNAL METHODS

        internal void Initialize()
        {
            // Calling this again while Initialized does nothing. If ValidateEntity fails, the
            // instance stays uninitialized, so a later call tries again.
            if (!Initialized && ValidateEntity())
            {
		        LoadUniqueReferences();

                // The name and format are settled before CreateOrGetChannel because both feed the
                // native create call and the permission bits.
                ValidateChannelName();
                ValidateTextureFormat();

		        // Detection runs before anything is applied, so the Restore hooks return the
		        // entity to its untouched state.
		        DetectRenderer();

                DetectMaterial();
                DetectTexture();
                DetectScale();
                DetectFlips();
                DetectCorners();

                SetPhysicsObject();

                if (this.EvmevoChannel.AllowAudioSupport)
                {
                    SetAudioSource();
                }

                // Returns a channel that may already be playing, or a fresh one.
                channelInfo = CreateOrGetChannel();

                // If playback has already started, this instance catches up at once: it shows the
                // current texture, raises OnPlaybackStarted, seeds the visibility stats, then fits
                // and flips.
                if (channelInfo != null && channelInfo.hasPlaybackInitiated)
                {
                    ApplyTexture();
                    TriggerOnPlaybackStarted();

			        ResetVisibilityStats();

                    ApplyShrinkToFit();
                    ApplyFlipsBase();
                }
                else
                {
                    // Otherwise the channel's fallback timer is started from the configured
                    // timeout.
                    channelInfo.FallbackTimer = this.EvmevoChannel.FallbackTimeout;
                }

                // Subscribing after the catch-up leaves later changes to the channel's callbacks.
                RegisterForChannelEvents();

                // Logo channels get their flips applied here even when playback has not started.
                if (channelInfo.isLogo)
                {
                    ApplyFlipsBase();
                }

                Initialized = true;
            }
        }

        internal void Tick()
        {
            // The only per-tick work is restarting after a core disable.
            CheckAndEnableAfterUninitialize();
        }

        internal void UnInitialize()
        {
            // Does nothing unless Initialize completed.
            if (Initialized)
            {
                // Reset so that after a later Initialize, the first visible frame is reported as a
                // change.
                _isVisible = false;

                // After this, channel callbacks no longer reach this instance, so the restores
                // below are not followed by a re-apply from the channel.
                UnRegisterForChannelEvents();

                RestoreTexture();
                RestoreFlips();
                RestoreScale();

                UnLoadUniqueReferences();

                _originalMaterial = null;

                if (channelInfo != null)
                {
                    // Releases the channel texture instance. Nulling channelInfo turns the
                    // null-guarded methods into no-ops.
                    ChannelManager.DestroyTextureInstance(channelInfo);
                    channelInfo = null;
                }

                Initialized = false;
            }
        }

        /// <summary>
        /// This method and the forwarding methods below do nothing before Initialize or after
        /// UnInitialize, because channelInfo is null then.
        /// </summary>
        internal void Resync()
        {
            if (channelInfo != null)
            {
                channelInfo.Resync();
            }
        }

        internal void ResetTags(string tags)
        {
            if (channelInfo != null)
            {
                channelInfo.ResetTags(tags);
                // Copies the tags into PublicData so the readable copy matches what the channel
                // was reset with.
                channelInfo.PublicData.ChannelTags = tags;
            }
        }

        internal void Interact(string objectName, int button = 0)
        {
            if (channelInfo != null)
            {
                // The call reaches the channel only if the channel allows interaction. Otherwise a
                // warning is logged and nothing else happens.
                if (channelInfo.PublicData.AllowsInteractive)
                {
                    channelInfo.Interact(objectName, button);
                }
                else
                {
                    EvmevoDebug.LogWarning("Animated Texture is not allowed to interact, but Interact function was called", null);
                }
            }
        }

        /// <summary>
        /// Same as the overload above, with the position passed through unchanged.
        /// </summary>
        internal void Interact(string objectName, Vector2 normalizedPosition, int button = 0)
        {
            if (channelInfo != null)
            {
                if (channelInfo.PublicData.AllowsInteractive)
                {
                    channelInfo.Interact(objectName, normalizedPosition, button);
                }
                else
                {
                    EvmevoDebug.LogWarning("Animated Texture is not allowed to interact, but Interact function was called", null);
                }
            }
        }

        /// <summary>
        /// The getters are called again on every ApplyFlipsBase, so a new getter takes effect the
        /// next time flips are applied.
        /// </summary>
        internal void SetFlipXReference(Func<bool> func) { _customFlipXGetter = func; }
        internal void SetFlipYReference(Func<bool> func) { _customFlipYGetter = func; }

        /// <summary>
        /// Passes the buffer and channel count to AudioManager together with this instance's
        /// channel. With no channel, the buffer is left untouched.
        /// </summary>
        internal void FillAudioBuffers(float[] data, int channels)
        {
            if (channelInfo != null)
            {
                AudioManager.FillAudioBuffers(data, channels, channelInfo);
            }
        }

        /// <summary>
        /// Called from a subclass's ApplyVisibilityStats to publish this frame's values before
        /// SetVisibilityStats compares them.
        /// </summary>
        internal void PutVisibilities(double angle, double visibility, double viewability)
        {
            Angle = angle;
            Visibility = visibility;
            Viewability = viewability;
        }

        /// <summary>
        /// Returns -1 when there is no channel, otherwise the channel's native handle.
        /// </summary>
        internal int GetChannelID()
        {
            var channelId = -1;

            if (channelInfo != null)
            {
                channelId = channelInfo.nativeId;
            }

            return channelId;
        }

        /// <summary>
        /// Renderer.material returns this renderer's own material instance, copying the shared one
        /// if needed. A null renderer yields null.
        /// </summary>
        internal Material GetPlacementMaterial(Renderer renderer)
        {
            Material material = null;

            if (renderer != null)
            {
                material = renderer.material;
            }

            return material;
        }

        internal List<GameObject> GetInterferingColliders()
        {
            return interferingObjects;
        }

    // PRIVATE METHODS

	    private int GetPermissions()
        {
            // Packs the channel flags into one integer for the native create call. Bits 0 to 5 are
            // logos, images, videos, web, interactive and static content. Bit 6 is the Evmevo
            // shader, bit 7 a generated name and bit 8 a non-empty fallback clip path. The format
            // value starts at bit 9, and mipmaps use bit 13. Example: logos and images only, with
            // format 0, give 1 | 2 = 3.
            int permissions = (EvmevoChannel.AllowsLogos ? 1 : 0);

            permissions |= (EvmevoChannel.AllowsImages ? 2 : 0);
            permissions |= (EvmevoChannel.AllowsVideos ? 4 : 0);
            permissions |= (EvmevoChannel.AllowsWeb ? 8 : 0);
            permissions |= (EvmevoChannel.AllowsInteractive ? 16 : 0);

            permissions |= (EvmevoChannel.StaticContent ? 32 : 0);
            // Format values below 16 stay within bits 9 to 12, below the mipmap bit.
            permissions |= ((int)EvmevoChannel.TextureFormat) << 9;
            permissions |= (EvmevoChannel.GenerateMipmaps ? 8192 : 0);

            permissions |= (_usingEvmevoShader ? 64 : 0);
            permissions |= (_randomChannelName ? 128 : 0);

            permissions |= (EvmevoChannel.FallbackClipPath != null && EvmevoChannel.FallbackClipPath.Length > 0 ? 256 : 0);

            return permissions;
        }

        /// <summary>
        /// Starts from the worst values, angle 180 with zero visibility and viewability, then
        /// re-measures through UpdateVisibilityStats.
        /// </summary>
        private void ResetVisibilityStats()
        {
            if (channelInfo != null)
            {
                Angle = 180;
                Visibility = 0;
                Viewability = 0;

                UpdateVisibilityStats();
            }
        }

        private EvmevoChannelInfo CreateOrGetChannel()
        {
            var isLogo = GetLogoState();
            int permissions = GetPermissions();

            // The aspect ratio is the first of the two scale-and-bias values sent to the native
            // create call, with 1 as the second.
            Vector2 scaleAndBias = new Vector2(EvmevoChannel.AspectRatio, 1.0f);

            // The sample rate depends on whether audio is allowed, and is also stored on the
            // channel.
            int sampleRate = AudioManager.GetCurrentSampleRate(EvmevoChannel.AllowAudioSupport);

            // Create Evmevo Texture Handle
            int nativeId = EvmevoNative.TextureCreateInstance(
                EvmevoChannel.ChannelName, EvmevoChannel.ChannelTags,
                permissions, scaleAndBias.x, scaleAndBias.y,
                EvmevoChannel.AllowShrinkToFit, sampleRate,
                EvmevoChannel.ForcedWidth, EvmevoChannel.ForcedHeight);

            // ChannelManager looks up or wraps the native handle, and the logo state is stored on
            // the result.
            var channelInfo = ChannelManager.CreateOrGet(nativeId, EvmevoChannel, !isLogo);

            channelInfo.isLogo = isLogo;
            channelInfo.AudioSampleRate = sampleRate;

            return channelInfo;
        }

        private void ValidateTextureFormat()
        {
            // Either Unity loader path forces ARGB32 whatever format was configured. Otherwise
            // only Auto is replaced by a computed format, and an explicit format is kept.
            if(EvmevoCore.IsUsingUnityImageLoader || EvmevoCore.IsUsingUnityTextureUploader)
            {
                EvmevoChannel.TextureFormat = EvmevoTextureFormat.ARGB32;
            }
            else if (EvmevoChannel.TextureFormat == EvmevoTextureFormat.Auto)
                EvmevoChannel.TextureFormat = TextureFormatInfo.GetTextureFormatAutomatically(EvmevoChannel);
        }

        private void ValidateChannelName()
        {
            // An empty name becomes eight characters drawn from the source string by the shared
            // static Random and wrapped in braces, giving ten characters. A non-empty name is left
            // as it is.
            if (EvmevoChannel.ChannelName.Length == 0)
            {
                var randomChannelName = "";
                var source = "01234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

                for (var i = 0; i < 8; i++)
                {
                    randomChannelName += source[_randomSeed.Next(source.Length)];
                }

                _randomChannelName = true;

                EvmevoChannel.ChannelName = "{"+randomChannelName+"}";
            }
        }

        private void SetVisibilityStats()
        {
            // Keeps the best stats offered for this channel. A reading that passes the minimum
            // beats one that does not. Between two passing readings, higher viewability wins, then
            // higher visibility, then a smaller angle. Between two failing readings, only higher
            // visibility wins, and a failing reading never replaces a passing one. Example: both
            // pass with viewability 0.5, so current visibility 300 beats stored 200.
            bool currentIsPassingMinimumVisibility = VisibilityPassMinimum(
                Angle,
                Visibility,
                Viewability);

            bool storedIsPassingMinimumVisibility = VisibilityPassMinimum(
                channelInfo.Angle,
                channelInfo.Visibility,
                channelInfo.Viewability);

            if (currentIsPassingMinimumVisibility && !storedIsPassingMinimumVisibility)
            {
                // This is better, because it was not passing, so we want to override with this one
                channelInfo.Angle = Angle;
                channelInfo.Visibility = Visibility;
                channelInfo.Viewability = Viewability;
            }
            else if (currentIsPassingMinimumVisibility && storedIsPassingMinimumVisibility)
            {
                // Compare best visibilities
                if (Viewability > channelInfo.Viewability)
                {
                    // This is better, because it has better viewability
                    channelInfo.Angle = Angle;
                    channelInfo.Visibility = Visibility;
                    channelInfo.Viewability = Viewability;
                }
                else if (Viewability == channelInfo.Viewability)
                {
                    // If they share the same visibility, we want to compare raw visibility in the screen
                    if (Visibility > channelInfo.Visibility)
                    {
                        // This is better, because it has better raw visibility
                        channelInfo.Angle = Angle;
                        channelInfo.Visibility = Visibility;
                        channelInfo.Viewability = Viewability;
                    }
                    else if (Visibility == channelInfo.Visibility)
                    {
                        // If they share the same visibility, we want to fallback to who is face-er to the camera
                        if (Angle < channelInfo.Angle)
                        {
                            // This is better, because is more face-er towards the camera
                            channelInfo.Angle = Angle;
                            channelInfo.Visibility = Visibility;
                            channelInfo.Viewability = Viewability;
                        }
                    }
                }
            }
            else if (!currentIsPassingMinimumVisibility && !storedIsPassingMinimumVisibility)
            {
                if (Visibility > channelInfo.Visibility)
                {
                    // This is better, because it has better raw visibility even if is not meeting the min criteria
                    channelInfo.Angle = Angle;
                    channelInfo.Visibility = Visibility;
                    channelInfo.Viewability = Viewability;
                }
            }
        }

        private bool VisibilityPassMinimum(double angle, double visibility, double viewability)
        {
            // Passes only when the angle is at most the maximum and both viewability and
            // visibility reach their minimums, bounds included.
            return  LimitsUtility.GetMaxAngle() >= angle &&
                    LimitsUtility.GetMinViewability() <= viewability &&
                    LimitsUtility.GetMinVisibility() <= visibility;
        }

        private void ApplyFlipsBase()
        {
            // With no getter, the axis is not flipped.
            var flipY = (_customFlipYGetter != null) ? _customFlipYGetter() : false;
            var flipX = (_customFlipXGetter != null) ? _customFlipXGetter() : false;

            FlipY = flipY;
            FlipX = flipX;

            // Image-loader media without Unity's image loader, and video media without a
            // VideoPlayer, get their Y flip inverted. These cases need different media classes, so
            // at most one applies. Example: a Y getter returning true on such an image gives FlipY
            // false.
            if (channelInfo.mediaClass == MediaClass.ImageLoader && !EvmevoCore.IsUsingUnityImageLoader)
            {
                FlipY = !flipY;
            }

            if (channelInfo.mediaClass == MediaClass.VideoLoader && channelInfo.VideoPlayer == null)
            {
                FlipY = !flipY;
            }

            // The subclass hook then applies the computed FlipX and FlipY.
            ApplyFlips();
        }

        private void TriggerOnPlaybackStarted()
        {
            if (OnPlaybackStarted != null)
            {
                OnPlaybackStarted();
            }
        }

        private void TriggerOnPlaybackInit() { if (OnPlaybackInit != null) { OnPlaybackInit(); } }
        private void TriggerOnPlaybackComplete() { if (OnPlaybackComplete != null) { OnPlaybackComplete(); } }
        private void TriggerOnChannelEmpty() { if (OnChannelEmpty != null) { OnChannelEmpty(); } }
        private void TriggerOnChannelImpression() { if (OnChannelImpression != null) { OnChannelImpression(); } }
        private void TriggerOnPlaybackMaximize() { if (OnPlaybackMaximize != null) { OnPlaybackMaximize(); } }
        /// <summary>
        /// Handles the channel's request to show the renderer according to EnableAdRender, so false
        /// disables the renderer instead.
        /// </summary>
        private void EnableRendererIfNeeded() { SetRendererEnableState(EnableAdRender); }

        private void UpdateVisibilityStats()
        {
            // A change is reported once per transition, which keeps the shared visibilityCount
            // balanced. Stats and fullness values refresh only while visible, so they keep their
            // last values while hidden.
            var isVisible = GetVisibilityState();
            if (isVisible != _isVisible)
            {
                _isVisible = isVisible;
                if (isVisible)
                    OnBecameVisible();
                else
                    OnBecameInvisible();
            }

            if (isVisible)
            {
                ApplyVisibilityStats();

                PlaybackFullness = channelInfo.PlaybackFullness;
                ImpressionFullness = channelInfo.ImpressionFullness;
            }
        }

        private void CheckAndEnableAfterUninitialize()
        {
            // Restarts only after a runtime core disable. The flag is cleared before Initialize,
            // so the restart happens once.
            if (_coreDisableDuringRuntime && EvmevoCore.State != SDKState.Stopped)
            {
                _coreDisableDuringRuntime = false;
                Initialize();
            }
        }

        /// <summary>
        /// Every subscription here has a matching removal in UnRegisterForChannelEvents. Adding one
        /// without the other leaves this instance attached to the channel after UnInitialize.
        /// </summary>
        private void RegisterForChannelEvents()
        {
            // This is the global event that can tell System Configuration Error - Corrupted JSON etc
            //  it will assist to find the reason why channel isn't initalized in first place.
            EvmevoCore.OnConfigError += OnConfigError;

            channelInfo.OnCoreDisable += OnCoreDisable;
            channelInfo.EnableRendererIfNeeded += EnableRendererIfNeeded;
            channelInfo.ApplyMaterialWithTexture += ApplyTexture;
            channelInfo.ApplyShrinkToFit += ApplyShrinkToFit;
            channelInfo.ApplyFlips += ApplyFlipsBase;

            channelInfo.ResetVisibilityStats += ResetVisibilityStats;
            channelInfo.UpdateVisibilityStats += UpdateVisibilityStats;
            channelInfo.SetVisibilityStats += SetVisibilityStats;

            // The empty and impression events are subscribed twice: once to update counters and
            // the fallback, and once to re-raise the public event.
            channelInfo.OnChannelEmpty += OnPlacementEmptyEvent;
            channelInfo.OnChannelImpression += OnPlacementImpressionEvent;

            channelInfo.OnPlaybackInit += TriggerOnPlaybackInit;
            channelInfo.OnPlaybackStarted += TriggerOnPlaybackStarted;
            channelInfo.OnPlaybackComplete += TriggerOnPlaybackComplete;
            channelInfo.OnChannelEmpty += TriggerOnChannelEmpty;
            channelInfo.OnChannelImpression += TriggerOnChannelImpression;
            channelInfo.OnPlaybackMaximize += TriggerOnPlaybackMaximize;
        }

        private void UnRegisterForChannelEvents()
        {
            EvmevoCore.OnConfigError -= OnConfigError;

            channelInfo.OnCoreDisable -= OnCoreDisable;
            channelInfo.EnableRendererIfNeeded -= EnableRendererIfNeeded;
            channelInfo.ApplyMaterialWithTexture -= ApplyTexture;
            channelInfo.ApplyShrinkToFit -= ApplyShrinkToFit;
            channelInfo.ApplyFlips -= ApplyFlipsBase;

            channelInfo.ResetVisibilityStats -= ResetVisibilityStats;
            channelInfo.UpdateVisibilityStats -= UpdateVisibilityStats;
            channelInfo.SetVisibilityStats -= SetVisibilityStats;

            channelInfo.OnChannelEmpty -= OnPlacementEmptyEvent;
            channelInfo.OnChannelImpression -= OnPlacementImpressionEvent;

            channelInfo.OnPlaybackInit -= TriggerOnPlaybackInit;
            channelInfo.OnPlaybackStarted -= TriggerOnPlaybackStarted;
            channelInfo.OnPlaybackComplete -= TriggerOnPlaybackComplete;
            channelInfo.OnChannelEmpty -= TriggerOnChannelEmpty;
            channelInfo.OnChannelImpression -= TriggerOnChannelImpression;
            channelInfo.OnPlaybackMaximize -= TriggerOnPlaybackMaximize;
        }

        // VISIBILITY METHODS
        private void OnBecameVisible()
        {
            // visibilityCount counts the channel's visible instances, capped at useCount. The
            // native texture is told it is visible only on the step from 0 to 1. Example: two
            // instances becoming visible give counts 1 then 2, with one native call.
            if (channelInfo != null)
            {
                channelInfo.visibilityCount = Math.Min(channelInfo.visibilityCount + 1, channelInfo.useCount);

                if (channelInfo.visibilityCount == 1)
                    EvmevoNative.TextureSetVisibility(channelInfo.nativeId, true);
            }
        }

        private void OnBecameInvisible()
        {
            // The count never goes below zero. Native visibility is turned off only when the last
            // visible instance hides.
            if (channelInfo != null && (channelInfo.visibilityCount > 0))
            {
                channelInfo.visibilityCount--;

                if (channelInfo.visibilityCount == 0)
                    EvmevoNative.TextureSetVisibility(channelInfo.nativeId, false);
            }
        }

        // STATS METHODS
        private void OnPlacementImpressionEvent() { Impressions++; }

        private void OnPlacementEmptyEvent()
        {
            // A renderer that started disabled is disabled again when the channel plays no
            // placement. The default clip then plays on the channel, and the empty count goes up.
            if (!rendererInitiallyEnabled && EnableAdRender)
            {
                SetRendererEnableState(false);
            }

            Fallback.PlayDefaultClip(channelInfo);

            Empties++;
        }

        /// <summary>
        /// Any config error asks Fallback to play the fallback if one is needed.
        /// </summary>
        private void OnConfigError(string error) { Fallback.PlayFallbackIfNeeded(channelInfo); }

        /// <summary>
        /// UnInitialize runs first and the flag is set afterwards, so Tick re-initializes once the
        /// core is no longer stopped.
        /// </summary>
        private void OnCoreDisable() { UnInitialize(); _coreDisableDuringRuntime = true; }
    }
}
