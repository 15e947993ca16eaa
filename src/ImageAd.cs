/*
 * Fits a UI Image on a RectTransform into the AdBase lifecycle. ValidateEntity sets rectTransform,
 * and every other method reads it. DetectRenderer sets _image, which DetectTexture and
 * DetectMaterial then use. The Detect methods record the original sprite, material tag and scale.
 * The Apply methods swap in sprites built from the channel texture, flip the image, rescale it
 * toward a target aspect, and report visibility from the rect's corners. The Restore methods put
 * the recorded sprite and scale back. origScaleX, origScaleY and origAspect are shared state:
 * DetectScale fills them, and ApplyShrinkToFit and RestoreScale depend on them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace evmevo
{
	internal class ImageAd : AdBase
	{
        private RectTransform rectTransform;
        private Image _image = null;

        /// <summary>
        /// Displayed width over height, with scale included (rect.width*scaleX /
        /// rect.height*scaleY), as DetectScale found it.
        /// </summary>
        private float origAspect;
        private float origScaleX;
        private float origScaleY;

        /// <summary>
        /// Cleared after the first world-space warning, so each instance logs that warning once.
        /// </summary>
        private bool shouldWarningIfCanvasWorldSpace = true;
        private bool isEvmevoShader;
        private Material animatedTextureEvmevoShaderMaterial;

        private Bounds bounds;
        /// <summary>
        /// Buffers filled on every ApplyVisibilityStats call and reused across calls, not
        /// reallocated.
        /// </summary>
        private Vector3[] clockwiseWorldCorners = new Vector3[4];
        private Vector2[] cornersOfRectInScreenPlane = new Vector2[4];
        private RenderMode renderMode;

        private Sprite _originalSprite;

        public ImageAd() : base() {
        }

	    /// <summary>
	    /// Any other method on this instance dereferences rectTransform, so a false result means
	    /// the entity cannot be handled here.
	    /// </summary>
	    internal override bool ValidateEntity() {
		    rectTransform = Entity as RectTransform;
		    if(rectTransform == null) {
			    EvmevoDebug.LogError("Could not set entity as RectTransform");
		    }

		    return rectTransform != null;
	    }


	    /// <summary>
	    /// Registers this rect as an ad rect with the obstruction manager. UnLoadUniqueReferences
	    /// must remove it again.
	    /// </summary>
	    internal override void LoadUniqueReferences() {
		    CanvasObstructionManager.AddEvmevoRect(rectTransform);
	    }

	    /// <summary>
	    /// Must pass the same rectTransform that LoadUniqueReferences registered.
	    /// </summary>
	    internal override void UnLoadUniqueReferences() {
		    CanvasObstructionManager.RemoveEvmevoRect(rectTransform);
	    }

	    /// <summary>
	    /// Without the Evmevo shader, each flipped axis of the current localScale is multiplied by
	    /// -1. The change is relative, so two calls with FlipX true give x its starting sign again:
	    /// 2 becomes -2, then 2.
	    /// </summary>
	    internal override void ApplyFlips() {
            if (_image != null) {
                if (_usingEvmevoShader) {
                    ShaderUtility.ApplyFlips(_image.material, FlipX, FlipY);
                } else {
                    int newX = FlipX ? -1 : 1;
                    int newY = FlipY ? -1 : 1;

                    Vector3 currScale = _image.rectTransform.localScale;

                    _image.rectTransform.localScale = new Vector3(currScale.x * newX, currScale.y * newY, _image.rectTransform.localScale.z);
                }
            }
	    }

	    /// <summary>
	    /// Relies on _image.sprite being non-null; DetectTexture puts a 1x1 placeholder there when
	    /// none exists.
	    /// </summary>
	    internal override void ApplyTexture() {
            if (_image != null) {
                Texture2D newTexture = channelInfo.activeTexture;
                float originalSpriteWidth = _image.sprite.rect.width;
                float originalSpriteHeight = _image.sprite.rect.height;

                // Sprite.Create expects a normalised pivot. Dividing the old pixel pivot by the
                // old rect size gives one, for example (50,25) on a 100x50 sprite becomes
                // (0.5,0.5), so the relative pivot carries over whatever the new texture's size.
                Vector2 pivotNorm = new Vector2(_image.sprite.pivot.x / originalSpriteWidth, _image.sprite.pivot.y / originalSpriteHeight);
                _image.sprite = Sprite.Create(newTexture, new Rect(0, 0, newTexture.width, newTexture.height), pivotNorm);
            }
        }

        /// <summary>
        /// In ScaleMode 1 one axis of the original scale shrinks until the displayed aspect equals
        /// AspectRatio. Example: a 100x100 rect at scale 1 has origAspect 1; a target of 2 gives
        /// scale (1,0.5), 100 wide by 50 high; a target of 0.5 gives (0.5,1). Any other mode resets
        /// to the original scale with z set to 1.
        /// </summary>
        internal override void ApplyShrinkToFit() {
            var channelInfoSetup = channelInfo.channelInfoSetup;
            if(channelInfoSetup.ScaleMode == 1) {

                float targetAspect = channelInfoSetup.AspectRatio;
                float currentAspect = rectTransform.rect.width * rectTransform.localScale.x / (rectTransform.rect.height * rectTransform.localScale.y);

                // Exact float comparison: the scale is rewritten only when the aspects differ.
                if(currentAspect != targetAspect) {
                    if (targetAspect > origAspect) {
                        rectTransform.localScale =  new Vector3(origScaleX, origScaleY/targetAspect*origAspect, rectTransform.localScale.z);
                    } else {
                        rectTransform.localScale = new Vector3(origScaleX*targetAspect / origAspect, origScaleY, rectTransform.localScale.z);
                    }
                }
            } else {
                rectTransform.localScale = new Vector3(origScaleX, origScaleY, 1f);
            }
        }

        /// <summary>
        /// These defaults (no display, no scan, angle 180) are reported when there is no active
        /// camera or when the canvas is world space.
        /// </summary>
        internal override void ApplyVisibilityStats() {
            double displayPercentage = 0.0f;
            double scannedPercentage = 0.0f;
            double angle = 180.0f;

            bool UIAdHasCamera = (EvmevoCamera.ActiveCamera != null);
            if (UIAdHasCamera) {
                rectTransform.GetWorldCorners(clockwiseWorldCorners);
                bounds = new Bounds(clockwiseWorldCorners[0], Vector3.zero);
                for (int i = 1; i < 4; i++) {
                    bounds.Encapsulate(clockwiseWorldCorners[i]);
                }

                // Needs a Canvas on this object or on one of its ancestors.
                renderMode = rectTransform.GetComponentInParent<Canvas>().renderMode;

                if (renderMode == RenderMode.WorldSpace) {
                    if (shouldWarningIfCanvasWorldSpace) {
                        shouldWarningIfCanvasWorldSpace = false;
                        Debug.LogWarning("Evmevo does not support a 2D solution - RawImageAnimatedTexture on a Canvas with RenderMode: World Space, consider using the 3D solution - AnimatedTexture outside of the canvas instead.");
                    }
                } else {
                    // For a ScreenSpaceCamera canvas the world corners go through the camera to
                    // display points. An overlay canvas places its rects in screen-pixel
                    // coordinates, so those corners are copied as they are.
                    if (renderMode == RenderMode.ScreenSpaceCamera) {
                        for (int i = 0; i < 4; i++) {
                            cornersOfRectInScreenPlane[i] = EvmevoCamera.WorldToDisplay(clockwiseWorldCorners[i]);
                        }
                    } else if (renderMode == RenderMode.ScreenSpaceOverlay) {
                        for (int i = 0; i < 4; i++) {
                            cornersOfRectInScreenPlane[i] = clockwiseWorldCorners[i];
                        }
                    }

                    // A 4x3 grid of 12 sample points is used; GetRectVisibilityPercentage does its
                    // own camera conversion for ScreenSpaceCamera.
                    scannedPercentage = GetRectVisibilityPercentage(clockwiseWorldCorners, renderMode, 4, 3);
                    displayPercentage = GetAreaOfQuadrilateral(cornersOfRectInScreenPlane);

                    // Screen-space UI is treated as facing the viewer head-on.
                    angle = 0.0f;
                }
            }

            PutVisibilities(angle, displayPercentage, scannedPercentage);
        }

        internal override bool GetLogoState() {
            return false;
        } 

        internal override bool GetVisibilityState() {
            return _image != null && _image.enabled;
        }

        internal override void SetPhysicsObject() {
        }

        internal override void SetAudioSource() {
            AudioManager.AttachSourceToObject(rectTransform.gameObject, false);
        }
        internal override void SetRendererEnableState(bool enable) {
            if (_image != null) {
                if (_image.enabled != enable) {
                    _image.enabled = enable;
                }
            }
        }


        /// <summary>
        /// Requires an Image on the same object; rendererInitiallyEnabled reads its enabled state
        /// at once.
        /// </summary>
        internal override void DetectRenderer() {
            _image = rectTransform.GetComponent<Image>();
            rendererInitiallyEnabled = _image.enabled;
        }

        /// <summary>
        /// A non-empty EvmevoShaderType tag on the Image's material marks it as an Evmevo shader
        /// material, and that material is kept.
        /// </summary>
        internal override void DetectMaterial() {
            Material material = _image.material; 
            string evmevoShaderType = material.GetTag("EvmevoShaderType", false);
            isEvmevoShader = !string.IsNullOrEmpty(evmevoShaderType);
            if (isEvmevoShader) {
                animatedTextureEvmevoShaderMaterial = material;
            }
        }

        /// <summary>
        /// When there is no sprite, a 1x1 placeholder is installed and recorded as the original.
        /// RestoreTexture then puts the placeholder back, not null.
        /// </summary>
        internal override void DetectTexture() {
            if (_image != null) {
                _originalSprite = _image.sprite;
            }
            if (_originalSprite == null) {
                Texture2D emptyTexture = new Texture2D(1, 1);
                Sprite emptySprite = Sprite.Create(emptyTexture, new Rect(0, 0, emptyTexture.width, emptyTexture.height), Vector2.zero);
                _image.sprite = emptySprite;
                _originalSprite = emptySprite;
            }
        }

        /// <summary>
        /// Must run before ApplyShrinkToFit or RestoreScale, since both rebuild the scale from
        /// these values.
        /// </summary>
        internal override void DetectScale() {
            origScaleX = rectTransform.localScale.x;
            origScaleY = rectTransform.localScale.y;
            origAspect = rectTransform.rect.width*origScaleX / (rectTransform.rect.height*origScaleY);
        }

        internal override void DetectFlips() {
            //Nothing to do.
        }

        internal override void DetectCorners() {
            //Nothing to do.
        }

        /// <summary>
        /// z is forced to 1 and is not restored from a recorded value.
        /// </summary>
        internal override void RestoreScale() {
            rectTransform.localScale = new Vector3(origScaleX, origScaleY, 1f);
        }

        internal override void RestoreFlips() {
            //Nothing to do.
        }

        internal override void RestoreTexture() {
            if (_image != null) {
                _image.sprite = _originalSprite;
            }
        }

        /// <summary>
        /// Corner 0 and the edge vectors to its neighbours 1 and 3 span the rect, so corner0 + vw*x
        /// + vh*y with x and y in 0..1 covers all of it. Samples sit at cell centres: a width of 4
        /// gives x = 0.125, 0.375, 0.625, 0.875; a height of 3 gives y = 1/6, 1/2, 5/6. The result
        /// is hits over cells, for example 9 of 12 gives 0.75.
        /// </summary>
        private double GetRectVisibilityPercentage(Vector3[] clockwiseRectCorners, RenderMode renderMode, int scanWidth, int scanHeight) {
            Vector3 vw = clockwiseRectCorners[1] - clockwiseRectCorners[0]; //topRight - topLeft
            Vector3 vh = clockwiseRectCorners[3] - clockwiseRectCorners[0]; //bottomLeft - topLeft


            int numberOfPointsScanned = 0;
            for (int i = 0; i < scanHeight; i++) {
                float ypos = (i + 0.5f) / scanHeight;

                for (int j = 0; j < scanWidth; j++) {
                    float xpos = (j + 0.5f) / scanWidth;

                    Vector3 worldPointToCheck = CalculatePointToCheck(clockwiseRectCorners, vw, vh, ypos, xpos);
                    // For overlay canvases the world point already is a screen point and is tested
                    // unchanged.
                    if (renderMode == RenderMode.ScreenSpaceCamera) {
                        worldPointToCheck = EvmevoCamera.WorldToDisplay(worldPointToCheck);
                    }

                    Vector2[] displayCorners = EvmevoCamera.GetDisplayCorners();
                    bool check = EvmevoMath.IsPointWithinRect(worldPointToCheck, displayCorners);
                    if (check) {
                        numberOfPointsScanned++;
                    } 
                }
            }
            return (double)numberOfPointsScanned / (scanHeight * scanWidth);
        }

        private static Vector3 CalculatePointToCheck(Vector3[] clockwiseRectCorners, Vector3 vw, Vector3 vh, float ypos, float xpos) {
            return vw*xpos + clockwiseRectCorners[0] + vh*ypos;
        }

        /// <summary>
        /// Corners are passed in the order 1,0,3,2 rather than as stored, and the score is narrowed
        /// to float.
        /// </summary>
        private float GetAreaOfQuadrilateral(Vector2[] clockwiseRectCorners) {
            Vector2[] displayCorners = EvmevoCamera.GetDisplayCorners();
            List<Vector2> clockWiseList = new List<Vector2>() { clockwiseRectCorners[1], clockwiseRectCorners[0], clockwiseRectCorners[3], clockwiseRectCorners[2] };
            var screenScore = (float)EvmevoMath.CalculateScreenScore(clockWiseList, displayCorners);
            return screenScore;
        }
    }


}
