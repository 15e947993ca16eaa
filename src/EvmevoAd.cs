/*
 * Attaches an ad to the renderer or UI element on its GameObject and exposes it to other scripts.
 * When enabled, a coroutine waits for the core SDK to leave its INIT state and for a channel to be
 * assigned. It then builds an AdBase that matches the object's renderer, copies the placement
 * settings into it, relays its events as this component's own, and initializes it. Each frame the
 * AdBase is ticked and fed audio buffers. Disabling tears it down, so re-enabling builds a fresh
 * one. While no AdBase exists, every query returns -1, false or null and every call does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace evmevo
{
    [DisallowMultipleComponent]
    [AddComponentMenu("Evmevo/Evmevo Ad")]
    public class EvmevoAd : MonoBehaviour
    {
        #region Public members
        [Header("Channel")]
        public EvmevoChannelSO EvmevoChannel;

        /// <summary>
        /// Null until initialization finishes and again after disable. Every public getter and call
        /// checks it before use.
        /// </summary>
        internal AdBase AdBase;

        [Header("Placement")]
        public bool FlipX = false;
        public bool FlipY = false;
        public bool EnableRender = true;
        ///<note> Everything except the built-in "Ignore Raycast" layer (layer 2) </note>
        public LayerMask RaycastLayerMask = ~(1 << 2);
        #endregion

        #region Private members
        /// <summary>
        /// Filled by SetEvmevoChannel. When present it takes precedence over the inspector asset,
        /// both when initializing and in GetEvmevoChannelCopy.
        /// </summary>
        private EvmevoChannel _customEvmevoChannel = null;
        #endregion

        #region Public events
        /// <summary>
        /// These are raised only through the relays set up in RegisterActionBridge. Having no
        /// subscribers is fine because each relay uses ?.Invoke.
        /// </summary>
        public event System.Action OnPlaybackInit;
        public event System.Action OnPlaybackStarted;
        public event System.Action OnPlaybackMaximize;
        public event System.Action OnPlaybackComplete;
        public event System.Action OnChannelEmpty;
        public event System.Action OnChannelImpression;
        #endregion


        #region Public calls
        /// <summary>
        /// The -1 sentinel here and on the numeric properties below means no AdBase exists yet, or
        /// it has been torn down.
        /// </summary>
        public int ChannelID
        {
            get
            {
                return AdBase != null ? AdBase.GetChannelID() : -1;
            }
        }

        public bool Initialized
        {
            get
            {
                return AdBase != null ? AdBase.Initialized : false;
            }
        }

        public double Angle
        {
            get
            {
                return AdBase != null ? AdBase.Angle : -1;
            }
        }

        public double Viewability
        {
            get
            {
                return AdBase != null ? AdBase.Viewability : -1;
            }
        }

        public double Visibility
        {
            get
            {
                return AdBase != null ? AdBase.Visibility : -1;
            }
        }

        public double Empties
        {
            get
            {
                return AdBase != null ? AdBase.Empties : -1;
            }
        }

        public double Impressions
        {
            get
            {
                return AdBase != null ? AdBase.Impressions : -1;
            }
        }

        public float PlaybackFullness
        {
            get
            {
                return AdBase != null ? AdBase.PlaybackFullness : -1f;
            }
        }

        public float ImpressionFullness
        {
            get
            {
                return AdBase != null ? AdBase.ImpressionFullness : -1f;
            }
        }

        /// <summary>
        /// Like the calls that follow, this is silently ignored while AdBase is null, for example
        /// while the coroutine is still waiting for a channel.
        /// </summary>
        public void Resync()
        {
            if (AdBase == null) return;
            AdBase.Resync();
        }

        public void ResetTags(string tags)
        {
            if (AdBase == null) return;
            AdBase.ResetTags(tags);
        }

        public void Interact(string objectName, int button = 0)
        {
            if (AdBase == null) return;
            AdBase.Interact(objectName, button);
        }

        public void Interact(string objectName, Vector2 normalizedPosition, int button = 0)
        {
            if (AdBase == null) return;
            AdBase.Interact(objectName, normalizedPosition, button);
        }

        /// <summary>
        /// Returns null when neither a custom channel nor an inspector asset is set. The JSON round
        /// trip copies only the fields JsonUtility serializes.
        /// </summary>
        public EvmevoChannel GetEvmevoChannelCopy()
        {
            EvmevoChannel channel = null;
            if (_customEvmevoChannel != null)
            {
                channel = _customEvmevoChannel;
            }
            else if (EvmevoChannel != null)
            {
                channel = EvmevoChannel.ChannelData;
            }

            ///<note> Perform a deep copy of the instance to prevent modification of internal data </note>
            if (channel != null)
            {
                string jsonData = JsonUtility.ToJson(channel);
                channel = JsonUtility.FromJson<EvmevoChannel>(jsonData);
            }

            return channel;
        }

        /// <summary>
        /// A null argument is ignored, so this cannot clear a channel set earlier. Only a copy is
        /// stored, so the caller's later edits are not seen. It only takes effect if called before
        /// the coroutine picks a channel; after that, the change waits until the component is
        /// disabled and re-enabled.
        /// </summary>
        public void SetEvmevoChannel(EvmevoChannel evmevoChannel)
        {
            if (evmevoChannel != null)
            {
                string jsonData = JsonUtility.ToJson(evmevoChannel);
                _customEvmevoChannel = JsonUtility.FromJson<EvmevoChannel>(jsonData);
            }
        }

        public List<GameObject> GetInterferingColliders()
        {
            return AdBase == null ? null : AdBase.GetInterferingColliders();
        }
        #endregion

        #region MonoBehavior
        private void OnEnable()
        {
            // Each enable starts a new wait, which pairs with the teardown in OnDisable.
            StartCoroutine(PrepareForInitialization());
        }

        private void Update()
        {
            if (AdBase != null)
            {
                AdBase.Tick();
            }
        }

        private void OnDisable()
        {
            // The coroutine is stopped first, so a wait that is still pending cannot initialize a
            // new AdBase after teardown.
            StopAllCoroutines();
            UnInitialize();
        }

        private void OnAudioFilterRead(float[] data, int channels)
        {
            // Unity calls this on the audio thread. AdBase is read once into a local, so a null
            // assignment made by UnInitialize between the check and the call cannot cause a null
            // dereference.
            var adBase = AdBase;
            if (adBase != null)
            {
                adBase.FillAudioBuffers(data, channels);
            }
        }
        #endregion

        #region Virtual methods
        /// <summary>
        /// The first matching component wins, checked in the order shown. For example, an object
        /// with both a RawImage and an Image gets a RawImageAd. When nothing matches, an error is
        /// logged and null is returned, so Initialize skips all setup and AdBase stays null.
        /// </summary>
        internal virtual AdBase GetDerivedAdBase()
        {
            AdBase foundAdBase = null;

            if (GetComponent<MeshRenderer>())
            {
                foundAdBase = new MeshAd();
            }
            else if (GetComponent<SpriteRenderer>())
            {
                foundAdBase = new SpriteAd();
            }
            else if(GetComponent<UnityEngine.UI.RawImage>())
            {
                foundAdBase = new RawImageAd();
            }
            else if (GetComponent<UnityEngine.UI.Image>())
            {
                foundAdBase = new ImageAd();
            }
            else
            {
                EvmevoDebug.LogError("Renderer/UI Element not found!", null);
            }

            return foundAdBase;
        }

        /// <summary>
        /// Runs after the base settings are copied and before the event relays are registered and
        /// AdBase.Initialize is called, so overrides can adjust AdBase at that point.
        /// </summary>
        internal virtual void ApplyAdditionalSettings()
        {
            ///<note> Nothing besides Base, has been created </note>
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Each loop yields once per frame, so initialization can be delayed indefinitely without
        /// blocking.
        /// </summary>
        private System.Collections.IEnumerator PrepareForInitialization()
        {
            while (EvmevoCore.State == SDKState.INIT)
            {
                ///<note> Wait until the core has been initialized </note>
                yield return null;
            }

            // Waits for as long as it takes for a channel to be assigned, through either the
            // inspector field or SetEvmevoChannel.
            while (_customEvmevoChannel == null && EvmevoChannel == null)
            {
                ///<note> Ignore instances with no chnanel </note>
                yield return null;
            }

            // The custom channel is checked first, matching the precedence used in
            // GetEvmevoChannelCopy.
            if (_customEvmevoChannel != null )
            {
                Initialize(_customEvmevoChannel);
            }
            else if (EvmevoChannel != null)
            {
                // Instantiating clones the asset, so AdBase receives the clone's channel data
                // rather than the asset's. The clone object is destroyed at once, while its
                // ChannelData object remains referenced.
                EvmevoChannelSO instantiatedEvmevoChannel =
                    Instantiate(EvmevoChannel);
                EvmevoChannel channel =
                    instantiatedEvmevoChannel.ChannelData;
                Destroy(instantiatedEvmevoChannel);

                Initialize(channel);
            }
        }

        /// <summary>
        /// The settings are assigned and the relays registered before AdBase.Initialize, so any
        /// event AdBase raises from inside that call is already forwarded to subscribers.
        /// </summary>
        private void Initialize(EvmevoChannel evmevoChannel)
        {
            AdBase = GetDerivedAdBase();

            if (AdBase != null)
            {
                AdBase.Entity = transform;
                AdBase.EvmevoChannel = evmevoChannel;
                AdBase.EnableAdRender = EnableRender;
                AdBase.RaycastLayerMask = RaycastLayerMask;
                AdBase.SetFlipXReference(delegate { return FlipX; });
                AdBase.SetFlipYReference(delegate { return FlipY; });

                ApplyAdditionalSettings();
                RegisterActionBridge();

                AdBase.Initialize();
            }
        }

        private void UnInitialize()
        {
            if (AdBase != null)
            {
                UnRegisterActionBridge();
                AdBase.UnInitialize();
                // AdBase is nulled last, so the getters return their sentinels and Update stops
                // ticking from then on.
                AdBase = null;
            }
        }

        private void RegisterActionBridge()
        {
            // Each relay reads this component's event at the moment it fires, so subscribers added
            // after initialization still receive it.
            AdBase.OnPlaybackInit += delegate { OnPlaybackInit?.Invoke(); };
            AdBase.OnPlaybackStarted += delegate { OnPlaybackStarted?.Invoke(); };
            AdBase.OnPlaybackComplete += delegate { OnPlaybackComplete?.Invoke(); };
            AdBase.OnChannelEmpty += delegate { OnChannelEmpty?.Invoke(); };
            AdBase.OnChannelImpression += delegate { OnChannelImpression?.Invoke(); };
            AdBase.OnPlaybackMaximize += delegate { OnPlaybackMaximize?.Invoke(); };
        }

        private void UnRegisterActionBridge()
        {
            AdBase.OnPlaybackInit -= delegate { OnPlaybackInit?.Invoke(); };
            AdBase.OnPlaybackStarted -= delegate { OnPlaybackStarted?.Invoke(); };
            AdBase.OnPlaybackComplete -= delegate { OnPlaybackComplete?.Invoke(); };
            AdBase.OnChannelEmpty -= delegate { OnChannelEmpty?.Invoke(); };
            AdBase.OnChannelImpression -= delegate { OnChannelImpression?.Invoke(); };
            AdBase.OnPlaybackMaximize -= delegate { OnPlaybackMaximize?.Invoke(); };
        }
        #endregion
    }
}
