/*
 * Adapts a UI RawImage on a RectTransform to the ad base. Textures are assigned to the RawImage.
 * Flips go through its UV rect or an Evmevo shader material. Shrink-to-fit changes the rect's
 * local scale, starting from the scale and aspect recorded at detection. Visibility is measured
 * only on Screen Space canvases, by sampling a grid of points across the rect against the display
 * corners and scoring the rect's projected corners. While initialized, the rect is registered with
 * CanvasObstructionManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace evmevo
{
    internal class RawImageAd : AdBase
    {
        private UnityEngine.UI.RawImage _rawImage = null;
        private RectTransform rectTransform;

        private Texture _originalTexture;
        private Rect _originalRect;

        /// <summary>
        /// Buffers reused by every ApplyVisibilityStats call instead of being allocated each time.
        /// </summary>
        private Vector3[] clockwiseWorldCorners = new Vector3[4];
        private Vector2[] cornersOfRectInScreenPlane = new Vector2[4];

        /// <summary>
        /// Recorded by DetectScale. ApplyShrinkToFit and RestoreScale work from these values.
        /// </summary>
        private float origAspect;
        private float origScaleX, origScaleY;

        private bool isEvmevoShader;
        private Material animatedTextureEvmevoShaderMaterial;

        /// <summary>
        /// Limits the world-space warning to once per instance.
        /// </summary>
        private bool shouldWarningIfCanvasWorldSpace = true;

        private Bounds bounds;
        private RenderMode renderMode;

        internal override bool ValidateEntity()
        {
            // Entity must be a RectTransform. Anything else logs an error and fails validation.
            rectTransform = Entity as RectTransform;

            if (rectTransform == null)
            {
                EvmevoDebug.LogError ("Could not load entity as RectTransform", null);
            }

            return (rectTransform != null);
        }

        internal override void LoadUniqueReferences()
        {
            // Registers the rect with the obstruction manager, and UnLoadUniqueReferences removes
            // it again.
            CanvasObstructionManager.AddEvmevoRect(rectTransform);
        }

        internal override void UnLoadUniqueReferences()
        {
            CanvasObstructionManager.RemoveEvmevoRect(rectTransform);
        }

        internal override void ApplyFlips()
        {
            if (_rawImage != null)
            {
                if (_usingEvmevoShader)
                {
                    ShaderUtility.ApplyFlips(_rawImage.material, FlipX, FlipY);
                }
                else
                {
                    // Without the shader, a flip is a negative UV width or height, and the UV
                    // offset is kept.
                    var uv = _rawImage.uvRect;
                    var vw = FlipX ? -1 : 1;
                    var vh = FlipY ? -1 : 1;
                    _rawImage.uvRect = new Rect(uv.x, uv.y, vw, vh);
                }
            }
        }

        internal override void ApplyTexture()
        {
            if (_rawImage != null)
            {
                Texture2D activeTexture = channelInfo.activeTexture;

                _rawImage.texture = activeTexture;
            }
        }

        internal override void ApplyShrinkToFit()
        {
            var channelInfoSetup = channelInfo.channelInfoSetup;
            // ScaleMode 1 shrinks one axis so the displayed aspect matches the target. Any other
            // mode restores the recorded scale.
            if (channelInfoSetup.ScaleMode == 1)
            {
                float targetAspect = channelInfoSetup.AspectRatio;
                float currentAspect = rectTransform.rect.width * rectTransform.localScale.x / (rectTransform.rect.height * rectTransform.localScale.y);

                if (currentAspect != targetAspect)
                {
                    // Example: origAspect is 2 at scale 1,1. A target of 4 is larger, so Y becomes
                    // 1/4*2 = 0.5 and the aspect 2/0.5 = 4. A target of 1 is smaller, so X becomes
                    // 1*1/2 = 0.5 and the aspect 2*0.5 = 1.
                    if (targetAspect > origAspect)
                    {
                        rectTransform.localScale = new Vector3(origScaleX, origScaleY / targetAspect * origAspect, rectTransform.localScale.z);
                    }
                    else
                    {
                        rectTransform.localScale = new Vector3(origScaleX * targetAspect / origAspect, origScaleY, rectTransform.localScale.z);
                    }
                }
            }
            else
            {
                rectTransform.localScale = new Vector3(origScaleX, origScaleY, 1);
            }
        }

        internal override void ApplyVisibilityStats()
        {
            var viewPercentage = 0d;
            var visibilityAmount = 0d;
            // These defaults are published when there is no active camera or the canvas is world
            // space.
            var angleAmount = 180d;

            var hasCamera = EvmevoCamera.ActiveCamera != null;
            if (hasCamera)
            {
                rectTransform.GetWorldCorners(clockwiseWorldCorners);
                bounds = new Bounds(clockwiseWorldCorners[0], Vector3.zero);
                for (int i = 1; i < 4; i++)
                {
                    bounds.Encapsulate(clockwiseWorldCorners[i]);
                }

                // The render mode of the nearest parent canvas decides how the corners reach
                // screen space.
                renderMode = rectTransform.GetComponentInParent<Canvas>().renderMode;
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

                    // Texture Rect (Clockwise)
                    // [3]---------[2]
                    //  |           |
                    // [0]---------[1]

                    if (renderMode == RenderMode.ScreenSpaceCamera)
                    {
                        for (int i = 0; i < 4; ++i)
                        {
                            cornersOfRectInScreenPlane[i] = EvmevoCamera.WorldToDisplay(clockwiseWorldCorners[i]);
                        }
                    }
                    else if (renderMode == RenderMode.ScreenSpaceOverlay)
                    {
                        // World corners of a Screen Space Overlay canvas are already in screen
                        // pixels, so they are copied unchanged.
                        for (int i = 0; i < 4; ++i)
                        {
                            cornersOfRectInScreenPlane[i] = clockwiseWorldCorners[i];
                        }
                    }

                    // Samples a 4 by 3 grid. The angle is 0 because a screen-space rect faces the
                    // view.
                    viewPercentage = GetRectVisibilityPercentage(clockwiseWorldCorners, renderMode, 4, 3);
                    visibilityAmount = GetAreaOfQuadrilateral(cornersOfRectInScreenPlane);
                    angleAmount = 0;
                }
            }

            PutVisibilities(angleAmount, visibilityAmount, viewPercentage);
        }

        internal override bool GetLogoState()
        {
            return false;
        }

        internal override bool GetVisibilityState()
        {
            // Counts as visible whenever the RawImage is enabled, whatever its position on screen.
            return _rawImage != null && _rawImage.enabled;
        }

        internal override void SetPhysicsObject()
        {
        }

        internal override void SetAudioSource()
        {
            AudioManager.AttachSourceToObject(rectTransform.gameObject, false);
        }

        internal override void SetRendererEnableState (bool enable)
        {
            if (_rawImage != null && _rawImage.enabled != enable)
            {
                _rawImage.enabled = enable;
            }
        }

        internal override void DetectRenderer()
        {
            _rawImage = rectTransform.GetComponent<UnityEngine.UI.RawImage>();
            // Records whether the RawImage was enabled at detection, which decides whether an
            // empty channel disables it again.
            rendererInitiallyEnabled = _rawImage.enabled;
        }

        internal override void DetectMaterial()
        {
            var material = _rawImage.material;

            // A non-empty EvmevoShaderType tag marks an Evmevo shader, and only then is the
            // material kept.
            var tag = material.GetTag("EvmevoShaderType", false);
            isEvmevoShader = !string.IsNullOrEmpty(tag);

            if (isEvmevoShader)
            {
                animatedTextureEvmevoShaderMaterial = material;
            }
        }

        internal override void DetectTexture()
        {
            if (_rawImage != null)
            {
                _originalTexture = _rawImage.texture;
            }
        }

        internal override void DetectScale()
        {
            origScaleX = rectTransform.localScale.x;
            origScaleY = rectTransform.localScale.y;

            origAspect = rectTransform.rect.width * origScaleX / (rectTransform.rect.height * origScaleY);
        }

        internal override void DetectFlips()
        {
            if (_rawImage != null)
            {
                _originalRect = _rawImage.uvRect;
            }
        }

        internal override void DetectCorners()
        { }

        internal override void RestoreScale()
        {
            // X and Y come back from detection, and Z is set to 1.
            rectTransform.localScale = new Vector3(origScaleX, origScaleY, 1);
        }

        internal override void RestoreFlips()
        {
            if (_rawImage != null)
            {
                _rawImage.uvRect = _originalRect;
            }
        }

        internal override void RestoreTexture()
        {
            if (_rawImage != null)
            {
                _rawImage.texture = _originalTexture;
            }
        }

        /// <summary>
        /// Compute visibility percentage of the clockwise quad rect
        /// </summary>
        /// <param name="clockwiseRectCorners">
        /// Clockwise rectangle corners
        /// 3------2
        /// |      |
        /// 0------1
        /// </param>
        /// <param name="scanWidth">number of samples on x</param>
        /// <param name="scanHeight">number of samples on y</param>
        double GetRectVisibilityPercentage(Vector3[] clockwiseRectCorners, RenderMode renderMode, int scanWidth, int scanHeight)
        {
            // Samples the centre of each grid cell, projects it for camera canvases and counts the
            // points inside the display corners, giving a fraction from 0 to 1. For a 4 by 3 grid,
            // x takes 0.125, 0.375, 0.625 and 0.875, and y takes 1/6, 1/2 and 5/6. Nine points
            // inside out of twelve give 0.75.
            var vw = clockwiseRectCorners[1] - clockwiseRectCorners[0];
            var vh = clockwiseRectCorners[3] - clockwiseRectCorners[0];

            var count = 0;
            for (int yi = 0; yi < scanHeight; ++yi)
            {
                var ypos = (yi + 0.5f) / scanHeight;
                for (int xi = 0; xi < scanWidth; ++xi)
                {
                    var xpos = (xi + 0.5f) / scanWidth;
                    var pointToCheck = CalculatePointToCheck(clockwiseRectCorners, vw, vh, ypos, xpos);
                    if (renderMode == RenderMode.ScreenSpaceCamera)
                    {
                        pointToCheck = EvmevoCamera.WorldToDisplay(pointToCheck);
                    }
                    Vector2[] screenCorners = EvmevoCamera.GetDisplayCorners();
                    var testResult = EvmevoMath.IsPointWithinRect(pointToCheck, screenCorners);
                    if (testResult)
                    {
                        ++count;
                    }
                }
            }

            return (double)count / (scanHeight * scanWidth);
        }

        private static Vector3 CalculatePointToCheck(Vector3[] clockwiseRectCorners, Vector3 vw, Vector3 vh, float ypos, float xpos)
        {
            // Returns the point at fraction xpos along edge 0 to 1 and fraction ypos along edge 0
            // to 3, measured from corner 0.
            return (vw * xpos + clockwiseRectCorners[0] + vh * ypos);
        }

        /// <summary>
        /// Computes area of clockwise rect sitten on view screen
        /// </summary>
        /// <param name="clockwiseRectCorners">
        /// Clockwise rectangle corners
        /// 3------2
        /// |      |
        /// 0------1
        /// </param>
        /// <returns></returns>
        float GetAreaOfQuadrilateral(Vector2[] clockwiseRectCorners)
        {
            Vector2[] screenCorners = EvmevoCamera.GetDisplayCorners();

            // The corners are reordered 1, 0, 3, 2, which reverses the winding, before being
            // scored against the display corners. The method returns that score.
            Vector2 a = clockwiseRectCorners[1];
            Vector2 b = clockwiseRectCorners[0];
            Vector2 c = clockwiseRectCorners[3];
            Vector2 d = clockwiseRectCorners[2];

            var counterClockwiseRectCorners = new List<Vector2> { a, b, c, d };
            float score = (float)EvmevoMath.CalculateScreenScore(counterClockwiseRectCorners, screenCorners);
            return score;
        }
    }
}
