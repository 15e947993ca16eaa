using UnityEngine;
using System;
using System.Collections.Generic;

namespace evmevo
{
    public abstract class RawImageAnimatedTextureBase : MonoBehaviour
    {
        public delegate bool RawImageComponentPresentAndEnabledDelegate();
        public delegate bool RawImagePresentDelegate();
        public delegate bool GetRawImageEnabledDelegate();
        public delegate void SetRawImageUVRectDelegate(Rect newRect);
        public delegate UnityEngine.Rect GetRawImageUVRectDelegate();
        public delegate void SetRawImageTextureDelegate(Texture t);
        public delegate void SetRawImageEnabledDelegate(bool enabled);
        public delegate Material GetRawImageMaterialDelegate();
        public delegate void SetRawImageMaterialDelegate(Material m);
        public delegate float GetRawImageColorADelegate();
        public delegate void SetRawImageMaterialShouldSwitchRBDelegate(int ShouldSwitch);
        public delegate void SetRawImageMaterialVisibleNormWidthDelegate(float visibleNormWidth);
        public delegate string GetRawImageMaterialEvmevoShaderTypeDelegate(string s);

        public enum ChannelType_t
        {
            DynamicImageAndVideo,
            DynamicVideo,     
            DynamicImage,     
            StaticImage,      
        };


        #region Variables
        //---------------------------------------------------
        #region Private Variables 
        private float mediaAspect = 0f;
        private bool shouldWarningIfCanvasWorldSpace = true;
       

        // Avoid re allocation on each frame:
        private Vector3[] clockwiseWorldCorners = new Vector3[4];
        private Vector2[] cornersOfRectInScreenPlane = new Vector2[4];
        #endregion
        //---------------------------------------------------
        #region Serialized Variables
        [Header("Evmevo UI Channel Description:")]
        [Tooltip("The channel name, evmevo placements are matched to channels, if you omit the channel name, it is randomly generated for you.")]
        public string channelName = "";                      // The Channel which we are displaying
        [Tooltip("Comma separated strings that can be used for placement matching and filtering")]
        public string channelTags = "";                      // The Channel which we are displaying

        [Header("Settings:")]
        [Tooltip("Common channel configurations")]
        public ChannelType_t channelType = ChannelType_t.DynamicImageAndVideo;     // This component doesn't support setting individual flags for each channel
        [SerializeField]
        [Tooltip("Enable RawImage component when content arrives")]
        private bool enablesRawImage;
        [SerializeField]
        private bool allowsInteractive;

        [Header("Mesh modification:")]
        [Tooltip("Shrink mesh height or width to fit any aspect ratio")]
        public bool shrinkToFitAspectRatio = true;

        [Header("Fallback media:")]
        [Tooltip("Default media to play in case of Empty or reached timeout, Pay attention that when using static placements, this will prevent SDK to override played clip, so you might want to do it programmatically if you can't make up a good fallback timeout")]
        public string defaultClip = "";
        [Tooltip("How much time does it take to fallback to default clip if no media playback initiated, use 0 for no timeout (or if you do it programmatically)")]
        public float fallbackTimeout = 0f;

        [Header("Channel tweaks:")]
        [Tooltip("Flip vertically")]
        public bool flipY = true;
        [Tooltip("If enabled, plays the audio of the served video when the video has an audio track. Audio Source will be added if one is not available")]
        public bool audioSupport = false;

        // This does not allow changing texture format, because it would basically change the material, and we'll lose all other Renderer.material settings from the Editor, which is undesired.
        [HideInInspector]
        public AnimatedTexture animatedTexture;                                              // The evmevo animatedTexture, that gets populated if your game object is of RawImage type.
        public EvmevoTextureFormat internalTextureFormat = EvmevoTextureFormat.EvmevoMinimal;      // If you chose lossy, your texture could suffer from color deviation
        private GameObject evmevoBasePlacement;                                                // In case the game object is RawImage type, we set this Evmevo internal placement, so that evmevo graphic units would receive all evmevo messages in their normal mode. This placement would not appear anywhere on the screen.
        private Material animatedTextureEvmevoShaderMaterial;                                  // The internal material the evmevo placement uses.

        private RectTransform rectTransform;                                                 // Cache local variable
        private float origAspect;                                                            // The raw image aspect (width/height)
        private float origScaleX;                                                            // The raw image original scale x (can be negative)
        private float origScaleY;                                                            // The raw image original scale y (can be negative)
        private bool isEvmevoShader;                                                           // We need to know whether we're attached to evmevo 
        private UnityEngine.Camera camera;
        private UnityEngine.RenderMode renderMode;

        public RawImageComponentPresentAndEnabledDelegate RawImageComponentPresentAndEnabledCallback = null;
        public GetRawImageEnabledDelegate GetRawImageEnabledCallback = null;
        public SetRawImageEnabledDelegate SetRawImageEnabledCallback = null;
        public GetRawImageUVRectDelegate GetRawImageUVRectCallback = null;
        public SetRawImageUVRectDelegate SetRawImageUVRectCallback = null;
        public SetRawImageTextureDelegate SetRawImageTextureCallback = null;
        public RawImagePresentDelegate RawImagePresentCallback = null;
        public GetRawImageMaterialDelegate GetRawImageMaterialCallback = null;
        public SetRawImageMaterialDelegate SetRawImageMaterialCallback = null;
        public GetRawImageColorADelegate GetRawImageColorACallback = null;
        #endregion
        //---------------------------------------------------
        #region Delegates and their assignment to internal methods
        public AnimatedTexture.OnPlaybackStartedDelegate onPlaybackStartedDelegate = null;
        public AnimatedTexture.OnPlaybackCompletedDelegate onPlaybackCompletedDelegate = null;
        public AnimatedTexture.OnPlaybackMaximizeDelegate onPlaybackMaximizeDelegate = null;
        public AnimatedTexture.OnPlaybackInitiatedDelegate onPlaybackInitiatedDelegate = null;
        public AnimatedTexture.OnPlaybackEmptyDelegate onPlaybackEmptyDelegate = null;
        public AnimatedTexture.OnPlaybackMediaInfoDelegate onPlaybackMediaInfoDelegate = null;
        #endregion
        //---------------------------------------------------

        #endregion

        #region Constructor
        protected RawImageAnimatedTextureBase()
        {

        }
        #endregion

        #region Evmevo Events & Utility Functions
        /// <summary>
        /// The visibility callback handed to the hidden placement. All three outputs stay at their
        /// "not visible" defaults unless the RawImage is present and enabled, a camera exists, and
        /// the canvas is not in world space.
        /// </summary>
        private void CustomVisibilityScoreDelegate(out double visibility, out double viewability, out double angle)
        {
            visibility = 0d;

            viewability = 0d;

            // 90 degrees is visible 
            angle = 180d;

            if (RawImageComponentPresentAndEnabledCallback())
            {
                // This is a critical resource(lots of use)y
                camera = EvmevoCamera.ActiveCamera;
                if (camera != null)
                {
                    // No allocation:
                    rectTransform.GetWorldCorners(clockwiseWorldCorners);


                    // Assumes a Canvas exists among the parents. Without one this throws a
                    // NullReferenceException on every visibility query.
                    renderMode = GetComponentInParent<Canvas>().renderMode;


                    // A world-space canvas is warned about once per component and then reports
                    // zero visibility, zero viewability and an angle of 180.
                    if (renderMode == RenderMode.WorldSpace)
                    {
                        if (shouldWarningIfCanvasWorldSpace)
                        {
                            shouldWarningIfCanvasWorldSpace = false;
                            Debug.LogWarning("Evmevo does not support a 2D solution - RawImageAnimatedTexture on a Canvas with RenderMode: World Space, consider using the 3D solution - AnimatedTexture outside of the canvas instead.");
                        }
                    }
                    else
                    {
                        if (renderMode == RenderMode.ScreenSpaceCamera)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                cornersOfRectInScreenPlane[i] = EvmevoCamera.WorldToDisplay(clockwiseWorldCorners[i]);
                            }
                        }
                        else if (renderMode == RenderMode.ScreenSpaceOverlay)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                // On an overlay canvas the world corners are already in screen
                                // pixels, so only z is dropped.
                                cornersOfRectInScreenPlane[i] = clockwiseWorldCorners[i];
                            }
                        }

                        // 4 columns by 3 rows of sample points.
                        viewability = GetRectVisibilityPercentage(clockwiseWorldCorners, camera, renderMode, 4, 3);
                        visibility = GetAreaOfQuadrilateral(cornersOfRectInScreenPlane);

                        // A screen-space canvas always faces the display, so the angle is fixed at
                        // 0.
                        angle = 0.0; // angle == 0, means straight angle to display.
                    }

                }
            }
        }

        private double GetRectVisibilityPercentage( Vector3[] clockwiseRectCorners, Camera camera, RenderMode renderMode, int scanWidth , int scanHeight )
        {
            /* We will initiate a X*Y scan in the following manner:

             C1 - (<vh> + <vw>) ---- C2 - (<vw>) 
            |[0]------------+--------- [1] | 
            | -----<vh>-----+-- ---    |  |
            |               |   |      |  | 
            |        x = (xpos+0.5)   |  | 
            |               |   |      | <w>
            |       y = (ypos+0.5) <h> |  | 
            |               |   |      |  | 
            | -----<vh>-----+-------   |  |
            |[3]------------+--------- [2] |
            C4 - (<vh>)  ---- C3 - (<vw> + <vh>) 

             */

            Vector3 vw = clockwiseRectCorners[1] - clockwiseRectCorners[0];
            Vector3 vh = clockwiseRectCorners[3] - clockwiseRectCorners[0];

            int visibleNumberOfPoints = 0;

            // Xpos:0->X 1/4,2/4,3/4,4/4 , Ypos:0->Y 1/3, 2/3, 3/3
            for (int ypos = 0; ypos < scanHeight; ypos++)
            {
                // Samples are taken at cell centres and never on the edges. With 3 rows, the
                // normalized y values are 1/6, 1/2 and 5/6.
                float normalizedYpos = (ypos + 0.5f) / scanHeight; // center

                for (int xpos = 0; xpos < scanWidth; xpos++)
                {
                    float normalizedXpos = (xpos + 0.5f) / scanWidth;  // center

                    // <vh> and <vw> are larger than <w> and <h> if screen is not same aspect as rect>
                    Vector3 pointInScene = CalculatePointToCheck(clockwiseRectCorners, vw, vh, normalizedYpos, normalizedXpos);

                    // In case of Screen plane Canvas, we need to map the calculations
                    if (renderMode == RenderMode.ScreenSpaceCamera)
                    {
                        // On a ScreenSpaceCamera canvas the sample is a world point and must be
                        // mapped to display coordinates before it is tested against the display
                        // corners. On a ScreenSpaceOverlay canvas the world position is already in
                        // screen pixels.
                        pointInScene = EvmevoCamera.WorldToDisplay(pointInScene);
                    }

                    // This is in screen coordinates
                    Vector2[] displayCorners = EvmevoCamera.GetDisplayCorners();

                    bool isWithinRelevantRect = EvmevoMath.IsPointWithinRect(pointInScene, displayCorners);
                    if (isWithinRelevantRect)
                    {
                        visibleNumberOfPoints++;
                    }
                }
            }

            // The fraction of sampled points that lie on the display, from 0 to 1. With the 4x3
            // grid used here, 9 visible points out of 12 gives 0.75.
            return visibleNumberOfPoints / ((double)scanHeight * scanWidth);

        }

        private static Vector3 CalculatePointToCheck(Vector3[] clockwiseRectCorners, Vector3 vw, Vector3 vh, float ypos, float xpos)
        {
            // Bilinear placement from corner 0 along the width and height edge vectors. This is
            // exact only while the rect is a parallelogram, which holds for a RectTransform's
            // world corners.
            Vector3 pointInScene = (vw * xpos + clockwiseRectCorners[0] + (vh * ypos));
            return pointInScene;
        }

        private float GetAreaOfQuadrilateral(Vector2[] clockwiseRectCorners)
        {
            Vector2[] screenCorners = EvmevoCamera.GetDisplayCorners();

            // Reorders the clockwise corners to 1,0,3,2, which reverses the winding passed to
            // CalculateScreenScore.
            List<Vector2> counterClockwiseRectCorners = new List<Vector2>{ clockwiseRectCorners[1],
                                                                                                                    clockwiseRectCorners[0],
                                                                                                                    clockwiseRectCorners[3],
                                                                                                                    clockwiseRectCorners[2]};


            float visibilityScore = (float)EvmevoMath.CalculateScreenScore(counterClockwiseRectCorners, screenCorners);

            return visibilityScore;

        }
        #endregion        
        //---------------------------------------------------
        #region AnimatedTexture Callbacks
        private void OnPlaybackStarted()
        {
            if (animatedTexture.isActiveAndEnabled)
            {
                if (enablesRawImage)
                {
                    SetRawImageEnabledCallback(true);
                    // The enable happens only once. Later playbacks leave the RawImage's enabled
                    // state to the user.
                    enablesRawImage = false;
                }

                if (RawImageComponentPresentAndEnabledCallback())
                {
                    // This way, we tackle the cases when in the same frame user did the following: Set gameObject to Inactive, or gameObject.RawImage enabled to false.
                    // It'll take functionality of the logo and video to RawImage, only if both the animatedTexture and RawImage are enabled.
                    // scenario: gameObject is active, RawImage component is active, and AnimatedTexture received content (image / video) from Evmevo
                    SetupRawImageForPlayback();

                }
            }

            if (onPlaybackStartedDelegate != null)
                onPlaybackStartedDelegate();
        }

        /// <summary>
        /// The order matters. The texture is set first, then the scale is fitted, then the UVs are
        /// flipped, then the shader values are copied. The fit relies on mediaAspect having been
        /// set earlier by OnPlaybackMediaInfo.
        /// </summary>
        private void SetupRawImageForPlayback()
        {
            Material animatedTextureM = animatedTexture.GetComponent<Renderer>().sharedMaterial;

            CopyDataFromAnimatedTexture(animatedTexture, animatedTextureM);

            if (IfNeedToApplyRawImageShrinkToFit())
                ApplyRawImageShrinkToFit();
            else
                ApplyOriginalScaleRawImage();

            ApplyUVFlipsToRawImageUVRectIfNeeded();

            ApplyEvmevoShaderSettings(animatedTextureM);
        }

        private void ApplyEvmevoShaderSettings(Material animatedTextureMaterial)
        {

            if (animatedTextureEvmevoShaderMaterial != null && isEvmevoShader)
            {
                int shouldSwitchRB = animatedTextureMaterial.GetInt("_ShouldSwitchRB");
                float visibleNormWidth = animatedTextureMaterial.GetFloat("_VisibleNormWidth");

                animatedTextureEvmevoShaderMaterial.SetInt("_ShouldSwitchRB", shouldSwitchRB);
                animatedTextureEvmevoShaderMaterial.SetFloat("_VisibleNormWidth", visibleNormWidth);
            }
        }

        private void ApplyUVFlipsToRawImageUVRectIfNeeded()
        {
            // We're taking into account both media-class, and scale. Scale x,y will never be negative (Evmevo limitation only accepts 0.0>1.0), 
            // but we often need to flip vertically, especially with 'FullCanvasClip' media types.

            float yFactor = 0;

            int mediaClass = animatedTexture.MediaClass;
            // MediaClass 1 is treated as video here and 0 as image, the same mapping
            // SetNextMediaShaderConfiguration uses.
            bool isVideo = mediaClass == 1;

            // Evmevo Media class will flip the uv.rect by it's own, so we need to counter this flip, and remains with unflipped uv.rect in case of Video
            if (EvmevoCore.IsUsingUnityImageLoader)
                yFactor = (isVideo ? -1 : 1);
            else
                yFactor = (flipY ? -1 : 1); // Not using unity texture loader here, so if flipY, the texture coming from native side needs to be flipped

            UnityEngine.Rect uvRect = GetRawImageUVRectCallback();
            // The flip is stored in uvRect.height, so the UV rect is rewritten only when it changes.
            if (yFactor != uvRect.height)
            {
                // A height of -1 samples the texture upside down. A height of 1 samples it
                // upright.
                SetRawImageUVRectCallback(new Rect(uvRect.x, uvRect.y, uvRect.width, yFactor));
            }

        }

        private void ApplyOriginalScaleRawImage()
        {
            rectTransform.localScale = new Vector3(origScaleX, origScaleY, rectTransform.localScale.z);
        }

        private void CopyDataFromAnimatedTexture(AnimatedTexture at, Material m)
        {
            channelName = at.channelName;

            SetRawImageTextureCallback(m.mainTexture);
        }

        private void ApplyRawImageShrinkToFit()
        {
            Vector3 newLocalScale;

            // This is measured from the current local scale, while origAspect came from lossy
            // scale. The two agree only when the parents are unscaled, so the comparison can still
            // fire when the fit is already applied.
            float currentAspect = (rectTransform.rect.width * rectTransform.localScale.x) / (rectTransform.rect.height * rectTransform.localScale.y);

            // Exact float inequality. Any tiny drift recomputes the scale, which is harmless
            // because the result is always derived from the stored original scale and never from
            // the current one.
            if (currentAspect != mediaAspect)
            {
                if (mediaAspect > origAspect)
                {
                    // Media wider than the rect keeps X and shrinks Y by origAspect/mediaAspect.
                    // For a 1.0 rect and 2.0 media, Y is halved, so the visible area becomes 2:1.
                    newLocalScale = new Vector3(origScaleX, origScaleY / mediaAspect * origAspect, rectTransform.localScale.z);
                }
                else
                {
                    // Media narrower than or equal to the rect keeps Y and shrinks X by
                    // mediaAspect/origAspect. For a 2.0 rect and 1.0 media, X is halved.
                    newLocalScale = new Vector3(origScaleX * mediaAspect / origAspect, origScaleY, rectTransform.localScale.z);
                }

                // The new scale is computed from lossy (world) values, so it is converted back
                // into local scale before it is assigned. Otherwise a scaled parent would apply
                // its scale twice.
                rectTransform.localScale = EvmevoMath.AdjustLocalScaleToWorldSpace(transform.localScale, transform.lossyScale, newLocalScale);
            }    
        }

        private bool IfNeedToApplyRawImageShrinkToFit()
        {
            bool isLogo = false;
            bool sizable = !isLogo;
            bool needToFit = animatedTexture.shrinkToFitAspectRatio;

            // A mediaAspect of 0 means no media info has arrived yet, and in that case the
            // original scale is restored instead of fitting. The flag is read from the placement,
            // which copied it from this component at setup.
            bool applyShrink = needToFit && sizable && (mediaAspect != 0f);

            return applyShrink;
            
        }

        private void OnPlaybackCompleted()
        {
            if (onPlaybackCompletedDelegate != null)
                onPlaybackCompletedDelegate();
        }

        private void OnPlaybackMaximize()
        {
            if (onPlaybackMaximizeDelegate != null)
                onPlaybackMaximizeDelegate();
        }

        private void OnPlaybackInitiated()
        {
            if (onPlaybackInitiatedDelegate != null)
                onPlaybackInitiatedDelegate();
        }

        private void OnPlaybackEmpty()
        {
            if (onPlaybackEmptyDelegate != null)
                onPlaybackEmptyDelegate();
        }

        private void OnPlaybackMediaInfo(string filePath, int mediaClass, int width, int height)
        {
            // The aspect must be stored before playback starts, because SetupRawImageForPlayback
            // reads it.
            SetNextMediaAspectRatio(width, height);

            SetNextMediaShaderConfiguration(mediaClass);

            RunPlaybackInfoDelegate(filePath, mediaClass, width, height);
        }

        private void SetNextMediaShaderConfiguration(int mediaClass)
        {
            if (isEvmevoShader)
            {
                // Change the shader keyworld to match Media class, it's only used for uv calculation and it's evmevo's inner material (the renderer which the user can’t see disabled) 
                if (mediaClass == 0)        // Image
                {
                    animatedTextureEvmevoShaderMaterial.DisableKeyword("MEDIA_CLASS_VIDEO");
                    animatedTextureEvmevoShaderMaterial.EnableKeyword("MEDIA_CLASS_IMAGE");
                }
                else if (mediaClass == 1)    // Video
                {
                    animatedTextureEvmevoShaderMaterial.DisableKeyword("MEDIA_CLASS_IMAGE");
                    animatedTextureEvmevoShaderMaterial.EnableKeyword("MEDIA_CLASS_VIDEO");
                }
            }

        }

        private void RunPlaybackInfoDelegate(string filePath, int mediaClass, int width, int height)
        {
            if (onPlaybackMediaInfoDelegate != null)
                onPlaybackMediaInfoDelegate(filePath, mediaClass, width, height);
        }

        private void SetNextMediaAspectRatio(int width, int height)
        {
            // A zero height falls back to a square aspect instead of dividing by zero. A zero
            // width with a non-zero height still yields 0, which turns off the shrink to fit.
            if (height == 0) // avoid division by zero
            {
                mediaAspect = 1f;
            }
            else
            {
                mediaAspect = (float)width / height;
            }
        }

        public void Interact()
        {
            animatedTexture.Interact(0);
        }

        public void Interact(Vector2 normalizedPosition, int button = 0)
        {
            animatedTexture.Interact(normalizedPosition, button);
        }

        #endregion
    //---------------------------------------------------
    #region Game Object Specific utility
        private void SetupPseudoEvmevoPlane(out GameObject evmevoBasePlacement, out AnimatedTexture animatedTexture, float origAspect)
        {
            animatedTexture = null;

            // The quad only holds the placement logic. It is parented under the RawImage, kept
            // inactive while it is configured, and its renderer stays disabled, so it is never
            // drawn.
            evmevoBasePlacement = GameObject.CreatePrimitive(PrimitiveType.Quad);
            evmevoBasePlacement.transform.SetParent(gameObject.transform);
            // It stays inactive until every field below is set, so the AnimatedTexture never
            // starts with default settings. It is activated at the end of this method.
            evmevoBasePlacement.SetActive(false);
            // Width follows the RawImage aspect with a height of 1, so the placement reports the
            // same shape as the UI rect.
            evmevoBasePlacement.transform.localScale = new Vector3(origAspect, 1f, 1f);
            evmevoBasePlacement.transform.position = new Vector3(0f, 0.5f, 0f);
            evmevoBasePlacement.GetComponent<Renderer>().enabled = false;

            

            animatedTexture = evmevoBasePlacement.AddComponent(typeof(AnimatedTexture)) as AnimatedTexture;
            // A 2D AudioSource is added only when audio support is requested, so the volume does
            // not depend on distance to the listener.
            if(audioSupport)
            {
                animatedTexture.audioSupport = true;
                AudioSource audioSource = evmevoBasePlacement.AddComponent<AudioSource>();
                audioSource.spatialBlend = 0f;  // converge mode to 2D for audio.                  
            }


           
           
            animatedTexture.channelName = channelName;

            animatedTexture.allowsWeb = false;      // not enabled: default
            animatedTexture.allowsLogos = false;    // not enabled: will produce warning
            animatedTexture.allowsInteractive = allowsInteractive;
            switch (channelType)
            {
                case ChannelType_t.DynamicImageAndVideo:
                    animatedTexture.allowsImages = true;
                    animatedTexture.allowsVideos = true;
                    animatedTexture.staticContent = false;
                    break;
                case ChannelType_t.DynamicImage:
                    animatedTexture.allowsImages = true;
                    animatedTexture.allowsVideos = false;
                    animatedTexture.staticContent = false;
                    break;
                case ChannelType_t.DynamicVideo:
                    animatedTexture.allowsImages = false;
                    animatedTexture.allowsVideos = true;
                    animatedTexture.staticContent = false;
                    break;
                case ChannelType_t.StaticImage:
                    animatedTexture.allowsImages = true;
                    animatedTexture.allowsVideos = false;
                    animatedTexture.staticContent = true;
                    break;
                            
            }


            animatedTexture.shrinkToFitAspectRatio = shrinkToFitAspectRatio;
            animatedTexture.defaultClip = defaultClip;
            animatedTexture.fallbackTimeout = fallbackTimeout;

            animatedTexture.channelTags = channelTags;

            animatedTexture.customVisibilityScoreDelegate = new AnimatedTexture.CustomVisibilityScoreDelegate_t(CustomVisibilityScoreDelegate);          

            RegisterAnimatedTextureCallbacks(animatedTexture);


            // Set the placement to use a material that suits media with transparency (supports aspect ratio mask + transparency for logos)
            animatedTexture.GetComponent<Renderer>().sharedMaterial = animatedTextureEvmevoShaderMaterial;
            animatedTexture.enablesMeshRenderer = false;
           
            animatedTexture.internalTextureFormat = internalTextureFormat;


            // We make sure that the screen which isn't a canvas UI, is not going to be obstructed by our pseudo evmevo plane.
            MeshCollider mc = animatedTexture.GetComponent<MeshCollider>();
            if (mc!= null)
                mc.enabled = false;

            evmevoBasePlacement.SetActive(true);
        }

        private void RegisterAnimatedTextureCallbacks(AnimatedTexture animatedTexture)
        {
            animatedTexture.OnPlaybackStarted += OnPlaybackStarted;
            animatedTexture.OnPlaybackCompleted += OnPlaybackCompleted;
            animatedTexture.OnPlaybackMaximize += OnPlaybackMaximize;
            animatedTexture.OnPlaybackInitiated += OnPlaybackInitiated;
            animatedTexture.OnPlaybackEmpty += OnPlaybackEmpty;
            animatedTexture.OnPlaybackMediaInfo += OnPlaybackMediaInfo;

        }

        private void UnRegisterAnimatedTextureCallbacks(AnimatedTexture animatedTexture)
        {
            animatedTexture.OnPlaybackStarted -= OnPlaybackStarted;
            animatedTexture.OnPlaybackCompleted -= OnPlaybackCompleted;
            animatedTexture.OnPlaybackMaximize -= OnPlaybackMaximize;
            animatedTexture.OnPlaybackInitiated -= OnPlaybackInitiated;
            animatedTexture.OnPlaybackEmpty -= OnPlaybackEmpty;
            animatedTexture.OnPlaybackMediaInfo -= OnPlaybackMediaInfo;

        }

        /// <summary>
        /// Must run after the subclass has assigned every RawImage callback. If any callback is
        /// missing the GameObject is deactivated, and if no RawImage is present the method returns
        /// before registering the rect.
        /// </summary>
        protected void InitializeBase()
        {
            bool isMissingRawImageCallbacks = AreRawImageCallbacksMissing();

            if (isMissingRawImageCallbacks)
            {
                EvmevoDebug.LogError("Please Use Raw Image Animated Texture component.\nAborting execution!");
                this.gameObject.SetActive(false);
                return;
            }
            else if(!RawImagePresentCallback())
            {
                EvmevoDebug.LogError("UI Game object must be a RawImage type");
                return;
            }
            else
            {
                // The original scale and aspect are stored first, because the placement's scale
                // and every later fit or restore use them.
                StoreRawImageValues();

                SetupMaterial();

                // Set up holder for our actual evmevo Plane information, and to make the RawImage usable with Evmevo.
                SetupPseudoEvmevoPlane(out evmevoBasePlacement, out animatedTexture, origAspect);
            }

            CanvasObstructionManager.AddEvmevoRect(rectTransform);

            if (null != animatedTexture)
            {
                // Enables the placement on the invisible gameObject but with AnimatedTexture behaviour which listens to callbacks related to the RawImage mesh, and updates on it the graphical details including creating and destroying underlying Native evmevo placement.
                animatedTexture.enabled = true;
            }
            
        }

        /// <summary>
        /// Reverses InitializeBase. The rect is unregistered, the scale is restored from the stored
        /// lossy values, the callbacks are removed, and the hidden placement object is destroyed.
        /// It assumes InitializeBase created animatedTexture.
        /// </summary>
        protected void UnInitializeBase()
        {
            CanvasObstructionManager.RemoveEvmevoRect(rectTransform);

            if (null != animatedTexture)
            {
                animatedTexture.enabled = false;
            }


            Vector3 origScale = new Vector3(origScaleX, origScaleY, 1);            
            // The original values are lossy, so they are converted back to local scale. z is
            // forced to 1.
            rectTransform.localScale = EvmevoMath.AdjustLocalScaleToWorldSpace(transform.localScale, transform.lossyScale, origScale);


            UnRegisterAnimatedTextureCallbacks(animatedTexture);


            Destroy(animatedTexture.gameObject);
        }

        private bool AreRawImageCallbacksMissing()
        {
            return RawImageComponentPresentAndEnabledCallback == null ||
                       GetRawImageEnabledCallback == null ||
                       SetRawImageEnabledCallback == null ||
                       GetRawImageUVRectCallback == null ||
                       SetRawImageUVRectCallback == null ||
                       SetRawImageTextureCallback == null ||
                       RawImagePresentCallback == null ||
                        GetRawImageMaterialCallback == null ||
                        SetRawImageMaterialCallback == null ||
                        GetRawImageColorACallback == null;
        }

        private void StoreRawImageValues()
        {
            /* Using Scale (because of pivot rotation) to get aspect ratio:
            Assume a rectTransform coordinate system that's on its corner, a visual rectangle of 2.0(w) by 6.0(h), and a scale of -0.2(X), 0.2(Y).  This yields a dot product of 2.0*0.2*6.0*0.2. The resulting vertices will be -0.2(X), 1.2 (Y) for vertexA 
            Since Rectt.xy is zero there and thus we get Scale(-0.4, 1.2, 1) and Rect (2.0, 6.0). Then the aspect is worked out in the following manner.
            Rect height * scale height / (Rect width ) * scale width
            6.0*1.2/2.0*-0.4 = -9.0  */

            rectTransform = GetComponent<RectTransform>();
           origScaleX = rectTransform.lossyScale.x;
           origScaleY = rectTransform.lossyScale.y;
            Rect r = rectTransform.rect;
            // Width over height in world units, sign included: a 200x100 rect with lossy scale
            // (-0.5, 0.5) gives (200*-0.5)/(100*0.5) = -2. A zero height gives an infinite or NaN
            // aspect.
            origAspect = (r.width * origScaleX) / (r.height * origScaleY);

        }

        private void SetupMaterial()
        {
            Material m = GetRawImageMaterialCallback();
            // Check if material is ours (tag exists). Can also be done with shader keyword. If tag is not found, we just copy the tag - in case our tag isn't found in the material - this is the tag we put in! 
            string evmevoType = m.GetTag("EvmevoShaderType", false);

            // An empty or absent tag means the material does not belong to Evmevo. The inner
            // material then stays null and the shader settings are skipped.
            isEvmevoShader = !String.IsNullOrEmpty(evmevoType);

            if (isEvmevoShader)
                animatedTextureEvmevoShaderMaterial = m;       
        }

        #endregion
    }
}
