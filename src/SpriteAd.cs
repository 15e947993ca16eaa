/*
 * Fits a SpriteRenderer on a Transform into the AdBase lifecycle. The Detect methods record the
 * original sprite, its pixel rect and PPU, the material, flips, and world (lossy) scale.
 * ApplyTexture builds a new sprite from the channel texture, choosing a PPU that ties its size to
 * the original rect. Where a BoxCollider exists, it also resizes the collider and recomputes local
 * corners and raycast sample points. ApplyVisibilityStats projects those corners and points
 * through the camera to report viewing angle, on-screen score and the share of unblocked raycast
 * hits. The Restore methods reapply the recorded sprite, flips and world scale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace evmevo {
    internal class SpriteAd : AdBase {
        private Transform transform = null;
        private Sprite _originalSprite = null;
        private SpriteRenderer _spriteRenderer = null;
        private Rect _originalSpriteRect;
        private float _originalSpritePPU;
        private bool _originalFlipX = false;
        private bool _originalFlipY = false;

        private Vector2 _cachedDisplayPoint = new Vector2();
        private Vector2 _cachedViewportPoint = new Vector2();
        /// <summary>
        /// Empty until DetectCorners or SetCornersForSprite fills it, so before then the visibility
        /// loop tests no points.
        /// </summary>
        private Vector3[] _planeRaycastPoints = new Vector3[0];
        private List<Vector2> _meshWorldToScreenCornerPoints = new List<Vector2>(4);

        public SpriteAd() : base() {
        }

        internal override bool ValidateEntity() {
            transform = Entity as Transform;
            if (transform == null) {
                EvmevoDebug.LogError("Could not load entity as Transform" );
            }
            return transform != null;
        }

        /// <summary>
        /// BeginRaycast and EndRaycast are optional hooks and are invoked only when assigned; the
        /// two should be paired for the same gameObject.
        /// </summary>
        internal override void LoadUniqueReferences() {
            if(EvmevoPhysicsUtility.BeginRaycast != null) {
                EvmevoPhysicsUtility.BeginRaycast(transform.gameObject);
            }
        }

        internal override void UnLoadUniqueReferences() {
            if (EvmevoPhysicsUtility.EndRaycast != null) {
                EvmevoPhysicsUtility.EndRaycast(transform.gameObject);
            }
        }

        /// <summary>
        /// Without the Evmevo shader the renderer flags are set outright, not toggled, so repeated
        /// calls are idempotent.
        /// </summary>
        internal override void ApplyFlips() {
            if (_spriteRenderer != null) {
                if (_usingEvmevoShader) {
                    ShaderUtility.ApplyFlips(_spriteRenderer.material, FlipX, FlipY);
                } else {
                    _spriteRenderer.flipX = FlipX;
                    _spriteRenderer.flipY = FlipY;
                }
            }
        }

        internal override void ApplyTexture() {
            Texture2D newTexture = channelInfo.activeTexture;
            Material material = GetPlacementMaterial(_spriteRenderer);

            if (_spriteRenderer != null) {
                //Shader Setup
                if (_usingEvmevoShader && channelInfo.channelInfoSetup != null) {
                    // The red/blue swap flag goes to the shader as 1 when set and 0 when not.
                    var readorder = channelInfo.channelInfoSetup.ShouldSwitchRB ? 1 : 0;
                    var normWidth = channelInfo.channelInfoSetup.VisibleNormWidth;
                    var mediaclass = channelInfo.mediaClass;
                    ShaderUtility.UpdateEvmevoShaderWithNewInfo(material, readorder, normWidth, mediaclass, _spriteRenderer.material);
                }

                material.mainTexture = newTexture;
                float originalSpriteWidth = _spriteRenderer.sprite.rect.width;
                float originalSpriteHeight = _spriteRenderer.sprite.rect.height;

                Vector2 pivotNorm = new Vector2(_spriteRenderer.sprite.pivot.x / originalSpriteWidth, _spriteRenderer.sprite.pivot.y / originalSpriteHeight);
                // The larger of the width and height ratios scales the original PPU, so the new
                // sprite fits inside the original footprint. Example: original 100x100 at PPU 100
                // is 1x1 unit; a 400x200 texture gets PPU max(4,2)*100 = 400 and spans 1 x 0.5
                // units.
                var spritePPU = Math.Max(newTexture.width / _originalSpriteRect.width, newTexture.height / _originalSpriteRect.height) * _originalSpritePPU;
                _spriteRenderer.sprite = Sprite.Create(newTexture, new Rect(0, 0, newTexture.width, newTexture.height), pivotNorm, spritePPU);

                //Make sure renderer bounds are updated -> fixes other issues
                BoxCollider col = transform.GetComponent<BoxCollider>();
                // Only when a BoxCollider exists is it resized to the new sprite bounds, with z 0,
                // and are corners and sample points rebuilt.
                if(col) {
                    var b = _spriteRenderer.sprite.bounds.size;
                    col.size = new Vector3(b.x, b.y, 0);
                    col.center = _spriteRenderer.sprite.bounds.center;
                    SetCornersForSprite();
                }
            }
        }

        internal override void ApplyShrinkToFit() {
            Vector3 newScale;
            bool needRecalcCorners = false;
            var channelInfoSetup = channelInfo.channelInfoSetup;
            var nextTexture = channelInfo.activeTexture;

            // In ScaleMode 0 the world scale stretches one axis by the ratio between the texture
            // aspect and the original sprite aspect, both measured with the original lossy scale.
            // Example: a 100x100 original at lossy (1,1,1) has currentAspect 1; a 400x200 texture
            // has aspect 2, which takes the else branch and gives (1,2,1). A null texture counts
            // as 1x1.
            if (channelInfoSetup.ScaleMode == 0) {
                int width = 1;
                int height = 1;
                if (nextTexture != null) {
                    width = nextTexture.width;
                    height = nextTexture.height;
                }

                float aspect = (width * _originalLossyScale.x) / (height * _originalLossyScale.y);
                float currentAspect = (_originalSpriteRect.width * _originalLossyScale.x) / (_originalSpriteRect.height * _originalLossyScale.y);

                if (aspect < currentAspect) {
                    newScale = new Vector3(_originalLossyScale.x * currentAspect / aspect, _originalLossyScale.y, _originalLossyScale.z);
                } else {
                    newScale = new Vector3(_originalLossyScale.x, _originalLossyScale.y * aspect / currentAspect, _originalLossyScale.z);
                }

                needRecalcCorners = true;

            } else {
                newScale = _originalLossyScale;
            }

            // The target is a world scale; the helper receives both the current local and lossy
            // scales in order to derive the local scale to assign.
            transform.localScale = EvmevoMath.AdjustLocalScaleToWorldSpace(transform.localScale, transform.lossyScale, newScale);

            if (needRecalcCorners) {
                // Rebuilds _planeRaycastPoints from the current local corners.
                DetectCorners();
            }
        }

        internal override void ApplyVisibilityStats() {
            // On any exception the error is logged and PutVisibilities is skipped for this call.
            try {
                double displayPercentage = 0.0f;
                double scannedPercentage = 0.0f;
                double angle = 180.0f;

                Camera cam = EvmevoCamera.ActiveCamera;

                if (cam != null) {
                    int scanWidth = EvmevoMath.RaycastScanWidth;
                    int scanHeight = EvmevoMath.RaycastScanHeight;
                    int numberOfPointsScanned = 0;

                    // Cleared so it holds only objects gathered during this call.
                    interferingObjects.Clear();

                    if (corners != null) {
                        _meshWorldToScreenCornerPoints.Clear();

                        // The corners are local points in the order top-left, top-right,
                        // bottom-left, bottom-right, matching SetCornersForSprite.
                        Vector3 topLeft = transform.TransformPoint(corners[0]);
                        Vector3 topRight = transform.TransformPoint(corners[1]);
                        Vector3 bottomLeft = transform.TransformPoint(corners[2]);
                        Vector3 bottomRight = transform.TransformPoint(corners[3]);

                        _meshWorldToScreenCornerPoints.Add(EvmevoCamera.WorldToViewportRect(topLeft));
                        _meshWorldToScreenCornerPoints.Add(EvmevoCamera.WorldToViewportRect(topRight));
                        _meshWorldToScreenCornerPoints.Add(EvmevoCamera.WorldToViewportRect(bottomLeft));
                        _meshWorldToScreenCornerPoints.Add(EvmevoCamera.WorldToViewportRect(bottomRight));

                        angle = EvmevoMath.CalculatePlacementAngle(cam, topLeft, topRight, bottomLeft, bottomRight);

                        //Add logic for double-sided 2D sprites
                        if (_spriteRenderer) {
                            // Folds the angle so a sprite seen from behind scores like one seen
                            // from the front: 150 becomes 30.
                            angle = Math.Min(angle, 180.0f - angle);
                        }

                        bool hit = false;
                        var hitPoint = Vector3.zero;

                        // A point counts only if its viewport position is not blocked by a canvas
                        // rect and the raycast from its display position reports a hit; each
                        // counted point is also passed to AuditColor.
                        foreach (Vector3 pt in _planeRaycastPoints) {
                            hitPoint = Vector3.zero;

                            var worldPoint = transform.TransformPoint(pt);

                            _cachedViewportPoint = EvmevoCamera.WorldToViewportRect(worldPoint);

                                bool viewPointBlocked = CanvasObstructionManager.IsPointBlocked(_cachedViewportPoint, interferingObjects);

                                if (!viewPointBlocked) {
                                    _cachedDisplayPoint = EvmevoCamera.WorldToDisplay(worldPoint);
                                    hit = EvmevoPhysicsUtility.CheckRaycast(transform.gameObject, RaycastLayerMask, interferingObjects, cam, _cachedDisplayPoint, ref hitPoint);

                                    if (hit) {
	                                    numberOfPointsScanned++;
                                       AuditColorUtility.AuditColor(channelInfo.playbackToken, _cachedViewportPoint, pt, FlipX, FlipY);                                    }
                            }
                        }

                        Vector2[] displayCorners = EvmevoCamera.GetDisplayCorners();
                        displayPercentage = EvmevoMath.CalculateScreenScore(_meshWorldToScreenCornerPoints, displayCorners);                       
                    }

                    // The denominator is RaycastScanWidth*RaycastScanHeight, while hits come from
                    // _planeRaycastPoints. With null corners the count stays 0, so the result is
                    // 0.
                    scannedPercentage = (double)numberOfPointsScanned / (scanWidth * scanHeight);                   
                }
                PutVisibilities(angle, displayPercentage, scannedPercentage);
            }
            catch (Exception ex) {
                EvmevoDebug.LogError("Exception while updating visibility stats: " + ex);
            }
        }

        internal override bool GetLogoState() {
            return false;
        }

        internal override bool GetVisibilityState() {
            bool state = false;
            if (_spriteRenderer != null) {
                state = _spriteRenderer.isVisible;
            }
            return state;
        }

        /// <summary>
        /// A BoxCollider is added only when the object has no Collider of any kind.
        /// </summary>
        internal override void SetPhysicsObject() {
            
            Collider comp = transform.GetComponent<Collider>();
            if (comp == null) {
                transform.gameObject.AddComponent<BoxCollider>();
            }
        }

        internal override void SetAudioSource() {
            AudioManager.AttachSourceToObject(transform.gameObject, true);
        }


        /// <summary>
        /// Sets the renderer to the requested state when its current state differs.
        /// </summary>
        internal override void SetRendererEnableState(bool enable) {
            if (_spriteRenderer != null && _spriteRenderer.enabled != enable) {
                _spriteRenderer.enabled = enable;
            }
        }


        /// <summary>
        /// Requires a SpriteRenderer; rendererInitiallyEnabled reads it immediately.
        /// </summary>
        internal override void DetectRenderer() {
            _spriteRenderer = transform.GetComponent<SpriteRenderer>();
            rendererInitiallyEnabled = _spriteRenderer.enabled;
        }

        internal override void DetectMaterial() {
            if (_spriteRenderer != null) {
                _originalMaterial = _spriteRenderer.material;
            }
        }

        /// <summary>
        /// When there is no sprite, a placeholder is shown but _originalSprite stays null, so
        /// RestoreTexture clears the sprite again. The rect and PPU come from whatever sprite is
        /// now on the renderer.
        /// </summary>
        internal override void DetectTexture() {
            if (_spriteRenderer != null) {
                _originalSprite = _spriteRenderer.sprite;
                if(_originalSprite == null) {
                    _spriteRenderer.sprite = CreateEmptySprite();
                }
                _originalSpriteRect = new Rect(_spriteRenderer.sprite.rect);
                _originalSpritePPU = _spriteRenderer.sprite.pixelsPerUnit;
            }
        }

        /// <summary>
        /// World scale is kept so that ApplyShrinkToFit and RestoreScale can target it whatever the
        /// parent scales are.
        /// </summary>
        internal override void DetectScale() {
            _originalLossyScale = transform.lossyScale;
        }

        internal override void DetectFlips() {
            if (_spriteRenderer != null) {
                _originalFlipX = _spriteRenderer.flipX;
                _originalFlipY = _spriteRenderer.flipY;
            }
        }

        internal override void DetectCorners() {
            if (corners != null) {
                _planeRaycastPoints = EvmevoMath.DistributePointsOnPlane(corners);
            }
        }

        internal override void RestoreScale() {
            transform.localScale = EvmevoMath.AdjustLocalScaleToWorldSpace(transform.localScale, transform.lossyScale, _originalLossyScale);
        }

        internal override void RestoreFlips() {
            if (_spriteRenderer != null) {
                _spriteRenderer.flipX = _originalFlipX;
                _spriteRenderer.flipY = _originalFlipY;
            }
        }

        internal override void RestoreTexture() {
            if (_spriteRenderer != null) {
                _spriteRenderer.sprite = _originalSprite;
            }
        }

        /// <summary>
        /// A 100x100 white texture with a centred pivot; at Sprite.Create's default of 100 PPU it
        /// spans 1x1 unit.
        /// </summary>
        private Sprite CreateEmptySprite() {
            Texture2D emptyTexture = new Texture2D(100, 100);
            Color[] pixels = new Color[emptyTexture.width * emptyTexture.height];
            for (int i = 0; i < pixels.Length; ++i) {
                pixels[i] = Color.white;
            } 
            emptyTexture.SetPixels(pixels);
            emptyTexture.Apply();
            Sprite emptySprite = Sprite.Create(emptyTexture, new Rect(0, 0, 100, 100), Vector2.one*.5f);
            return emptySprite;
        }

        /// <summary>
        /// Rotation is reset while extents are read, so they give the sprite's own half-size, not
        /// the wider axis-aligned box of a rotated sprite. Each corner is converted to local space,
        /// the rotation is restored, and sample points are redistributed from the new corners.
        /// </summary>
        private void SetCornersForSprite() {
            corners = new Vector3[4];
            var centerPt = _spriteRenderer.bounds.center;
            Quaternion currentRotation = _spriteRenderer.transform.rotation;

            _spriteRenderer.transform.rotation = Quaternion.identity;

            corners[1] = transform.InverseTransformPoint(centerPt + new Vector3(_spriteRenderer.bounds.extents.x, _spriteRenderer.bounds.extents.y, 0));
            corners[0] = transform.InverseTransformPoint(centerPt + new Vector3(-_spriteRenderer.bounds.extents.x, _spriteRenderer.bounds.extents.y, 0));
            corners[3] = transform.InverseTransformPoint(centerPt + new Vector3(_spriteRenderer.bounds.extents.x, -_spriteRenderer.bounds.extents.y, 0));
            corners[2] = transform.InverseTransformPoint(centerPt + new Vector3(-_spriteRenderer.bounds.extents.x, -_spriteRenderer.bounds.extents.y, 0));

            _spriteRenderer.transform.rotation = currentRotation;
            _planeRaycastPoints = EvmevoMath.DistributePointsOnPlane(corners);
        }
    }
}
