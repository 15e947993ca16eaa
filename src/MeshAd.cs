/*
 * MeshAd puts a channel's ad on a Transform that carries a MeshFilter and a MeshRenderer, and
 * later undoes it. The Detect methods record the renderer, material, texture, world scale, flip
 * state and four local corners. The Apply methods then set the active texture, the flips and an
 * aspect-fitted scale, and the Restore methods put back the recorded originals. Because Apply and
 * Restore read the fields that Detect fills, detection has to run first. ApplyVisibilityStats
 * computes an angle, an on-screen score and a raycast hit fraction. It uses the corners when they
 * exist and otherwise scans a grid over the mesh's screen rectangle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace evmevo
{
    internal class MeshAd : AdBase
    {
        /// <summary>
        /// Set by ValidateEntity from Entity. Every other member uses it without a null check, so
        /// ValidateEntity must have returned true first.
        /// </summary>
        Transform transform = null;

        /// <summary>
        /// When present, it supplies the corners and the net angle, and it sends ApplyShrinkToFit
        /// down the plane/quad branch.
        /// </summary>
        EvmevoMesh _evmevoMesh = null;

        Renderer _meshRenderer = null;

        MeshFilter _meshFilter = null;

        Texture _targetTexture = null;

        Texture _originalTexture = null;

        /// <summary>
        /// Set only in DetectCorners, when the mesh's instanced name marks it as a cube; no corners
        /// are produced in that case.
        /// </summary>
        bool _meshIsCube = false;

        /// <summary>
        /// True when DetectCorners finds a flat mesh facing +Z. ApplyShrinkToFit then compares x
        /// against y instead of x against z.
        /// </summary>
        bool _meshIsQuad = false;

        /// <summary>
        /// Flip flags read from the Evmevo shader at detection time, which RestoreFlips writes
        /// back.
        /// </summary>
        bool _originalShaderFlipsX = false;

        bool _originalShaderFlipsY = false;

        /// <summary>
        /// Original main texture tiling. The default (1, 1) means no mirroring on either axis.
        /// </summary>
        Vector2 _originalFlips = Vector2.one;

        /// <summary>
        /// Scratch values, overwritten for each sample point in ApplyVisibilityStats.
        /// </summary>
        Vector2 _cachedDisplayPoint = new Vector2();

        Vector2 _cachedViewportPoint = new Vector2();

        /// <summary>
        /// Local-space sample points rebuilt by DetectCorners. While the array is empty, the
        /// raycast loop does nothing and the hit count stays 0.
        /// </summary>
        Vector3[] _planeRaycastPoints = new Vector3[0];

        /// <summary>
        /// Cleared and refilled on every ApplyVisibilityStats call, then passed to
        /// CalculateScreenScore.
        /// </summary>
        List<Vector2> _meshWorldToScreenCornerPoints = new List<Vector2>(4);

        /// <summary>
        /// Vertex indices of the four corners picked the first time round, so later calls read the
        /// same vertices and the corners do not jump between frames.
        /// </summary>
        int[] _cornersI = null;

        /// <summary>
        /// Static, so the tiling warning is logged once for all MeshAd instances rather than once
        /// per placement.
        /// </summary>
        static bool _warnedFlipTextureScale = false;

        internal override bool ValidateEntity()
        {
            // The as cast yields null when Entity is some other kind of object, and that null is
            // reported as a failed validation.
            transform = Entity as Transform;

            if (transform == null)
                EvmevoDebug.LogError("Could not load entity as Transform");

            return transform != null;
        }

        internal override void LoadUniqueReferences()
        {
            // The optional raycast hook is paired with EndRaycast in UnLoadUniqueReferences on the
            // same game object.
            if(EvmevoPhysicsUtility.BeginRaycast != null)
                EvmevoPhysicsUtility.BeginRaycast(transform.gameObject);

            _evmevoMesh = transform.GetComponent<EvmevoMesh>();
            // A multi-segment EvmevoMesh turns shrink-to-fit off globally. The &= means any one
            // placement with more than one segment disables it for every channel, and a later
            // single-segment placement cannot turn it back on.
            if (_evmevoMesh) EvmevoChannel.AllowShrinkToFit &= _evmevoMesh.SegmentCount == 1;
        }

        internal override void UnLoadUniqueReferences()
        {
            if (EvmevoPhysicsUtility.EndRaycast != null)
                EvmevoPhysicsUtility.EndRaycast(transform.gameObject);
        }

        internal override void ApplyFlips()
        {
            // Without a renderer there is nothing to flip, so the call does nothing.
            if (_meshRenderer != null)
            {
                // The Evmevo shader flips in the shader itself and returns early, so the texture
                // tiling is left alone.
                if (_usingEvmevoShader)
                {
                    ShaderUtility.ApplyFlips(_meshRenderer.material, FlipX, FlipY);

                    return;
                }

                if (!_warnedFlipTextureScale)
                {
                    _warnedFlipTextureScale = true;

                    EvmevoDebug.LogWarning("Game object '" + transform.gameObject.name + "' is flipping texture by manipulating the main texture scale values, " +
                        "better use an Evmevo supported shader on a plane/quad when creating your placement.");
                }

                // With VisibleNormWidth 0.75, FlipX true and FlipY false, the scale set below is
                // (-0.75, 1). Without setup info the width is 1.
                float normalizedWidth = channelInfo.channelInfoSetup != null ? channelInfo.channelInfoSetup.VisibleNormWidth : 1;

                // Fallback when the shader is not an Evmevo one: a negative tiling component
                // mirrors the texture on that axis. The width is also scaled by VisibleNormWidth
                // so only the visible part of the ad is mapped. This affects every object drawn
                // with the instanced material.
                _meshRenderer.material.mainTextureScale = new Vector2(FlipX ? -normalizedWidth : normalizedWidth, FlipY ? -1 : 1);
            }
        }

        internal override void ApplyTexture()
        {
            var texture = channelInfo.activeTexture;
            // Obtained before the renderer check and used only inside it.
            var mtl = GetPlacementMaterial(_meshRenderer);

            // updates material to use correct format
            if (_meshRenderer != null)
            {
                // The shader receives the red/blue switch as 1 or 0, plus the visible width and
                // the media class. Without setup info this is skipped, but the texture is still
                // assigned.
                if(_usingEvmevoShader && channelInfo.channelInfoSetup != null)
                {
                    int mediaClass = channelInfo.mediaClass;

                    ShaderUtility.UpdateEvmevoShaderWithNewInfo(mtl, channelInfo.channelInfoSetup.ShouldSwitchRB ? 1 : 0, 
                        channelInfo.channelInfoSetup.VisibleNormWidth, mediaClass, _meshRenderer.material);
                }
                mtl.mainTexture = texture;
            }
        }

        internal override void ApplyShrinkToFit()
        {
            // A world-space target scale, converted to a local scale at the end of the method.
            Vector3 targetLossy;
            var shouldDetectCorners = false;

            // ci is used without a null check, so channelInfoSetup must be set before this runs.
            var ci = channelInfo.channelInfoSetup;

            // Scale to Fit with No Distortion = 1
            if (ci.ScaleMode == 1)
            {
                float lossyRatio;

                // plane or quad
                if (_meshIsQuad || _evmevoMesh)
                {
                    // Worked example: an original lossy scale of (4, 2, 1) gives a ratio of 2. An
                    // ad aspect of 3 yields (4, 1.33, 1), and an aspect of 1.78 yields (3.56, 2,
                    // 1), so the ad fits inside the original without stretching.
                    lossyRatio = _originalLossyScale.x / _originalLossyScale.y;

                    // NOTE: Evmevo decides and which to compare with based on the lossy scale

                    // Fits Longer Side to Quad
                    if (ci.AspectRatio > lossyRatio)
                    {
                        targetLossy = new Vector3(_originalLossyScale.x, _originalLossyScale.x / ci.AspectRatio, _originalLossyScale.z);
                    }
                    // fits width to Quad
                    else if (ci.AspectRatio < lossyRatio)
                    {
                        targetLossy = new Vector3(_originalLossyScale.y * ci.AspectRatio, _originalLossyScale.y, _originalLossyScale.z);
                    }
                    else
                    {
                        targetLossy = _originalLossyScale;
                    }
                }

                // cube
                else
                {
                    // Cubes are treated as lying in the x/z plane, so their z plays the role that
                    // y plays for a quad. The y scale is kept.
                    lossyRatio = _originalLossyScale.x / _originalLossyScale.z;

                    // Fits Longer Side to Quad
                    if (ci.AspectRatio > lossyRatio)
                    {
                        targetLossy = new Vector3(_originalLossyScale.x, _originalLossyScale.y, _originalLossyScale.x / ci.AspectRatio);
                    }

                    // fits width to Quad
                    else if (ci.AspectRatio < lossyRatio)
                    {
                        targetLossy = new Vector3(_originalLossyScale.z * ci.AspectRatio, _originalLossyScale.y, _originalLossyScale.z);
                    }
                    else
                    {
                        targetLossy = _originalLossyScale;
                    }
                }

                // Corners are re-detected only after an aspect fit, which also rebuilds the
                // raycast sample points.
                shouldDetectCorners = true;
            }
            // Just fit to Quad
            else
            {
                // Any other ScaleMode goes back to the original world scale and stretches the ad
                // to fill it.
                targetLossy = _originalLossyScale;
            }

            // lossyScale includes the parents' scales, so the world target is mapped back to a
            // localScale using the current local and lossy scales.
            transform.localScale = EvmevoMath.AdjustLocalScaleToWorldSpace(transform.localScale, transform.lossyScale, targetLossy);

            if (shouldDetectCorners) DetectCorners();
        }

        internal override void ApplyVisibilityStats()
        {
            try
            {
                // Defaults kept when there is no active camera or the object is behind it: 180 for
                // the angle and 0 for the screen score and the hit fraction.
                var visibleScore = 180.0;
                var screenScore = 0.0;
                var playAreaPointsFraction = 0.0;

                var cam = EvmevoCamera.ActiveCamera;

                if (cam != null)
                {
                    var playAreaPoints = 0;

                    var rayXRes = EvmevoMath.RaycastScanWidth;
                    var rayYRes = EvmevoMath.RaycastScanHeight;

                    // Reset here so this call's obstruction checks and raycasts start from an
                    // empty list.
                    interferingObjects.Clear();

                    _meshWorldToScreenCornerPoints.Clear();

                    // check visibility first

                    // 3d objects have 'corners'
                    if (corners != null)
                    {
                        var isInView = false;

                        // Only the object's pivot position is tested. If it is behind the camera,
                        // all scores keep their defaults.
                        var isInFrontOfCamera = EvmevoCamera.IsObjectInFrontOfCamera(transform.position);

                        if (isInFrontOfCamera)
                        {
                            // The corners are stored in local space and are moved to world space
                            // here, in top-left, top-right, bottom-left, bottom-right order.
                            var tl = transform.TransformPoint(corners[0]);
                            var tr = transform.TransformPoint(corners[1]);
                            var bl = transform.TransformPoint(corners[2]);
                            var br = transform.TransformPoint(corners[3]);

                            _meshWorldToScreenCornerPoints.Add(EvmevoCamera.WorldToViewportRect(tl));
                            _meshWorldToScreenCornerPoints.Add(EvmevoCamera.WorldToViewportRect(tr));
                            _meshWorldToScreenCornerPoints.Add(EvmevoCamera.WorldToViewportRect(bl));
                            _meshWorldToScreenCornerPoints.Add(EvmevoCamera.WorldToViewportRect(br));

                            // The four viewport points decide whether the rectangle faces the
                            // camera. The angle is computed either way, but sampling and screen
                            // scoring happen only when it does.
                            isInView = EvmevoMath.IsRectangleFacingOppositeDirection(_meshWorldToScreenCornerPoints);

                            // NOTE: When EvmevoMesh is present, ignore meshCalc_ because
                            // it is doesn't properly handle the combined normal of the two segments.
                            if (_evmevoMesh != null)
                            {
                                visibleScore = _evmevoMesh.GetNetAngle();
                            }
                            else
                            {
                                visibleScore = EvmevoMath.CalculatePlacementAngle(cam, tl, tr, bl, br);
                            }


                            // this might be out of the viewport
                            if (isInView)
                            {
                                var hit = false;
                                var hitPoint = Vector3.zero;

                                // Loop through all distributed points
                                foreach (var p in _planeRaycastPoints)
                                {
                                    hitPoint = Vector3.zero;
                                    var wp = transform.TransformPoint(p);

                                    _cachedViewportPoint = EvmevoCamera.WorldToViewportRect(wp);

                                    var point_visible = !CanvasObstructionManager.IsPointBlocked(_cachedViewportPoint, interferingObjects);

                                    // only raycast visible points
                                    if (point_visible)
                                    {
                                        _cachedDisplayPoint = EvmevoCamera.WorldToDisplay(wp);

                                        hit = EvmevoPhysicsUtility.CheckRaycast(transform.gameObject, RaycastLayerMask, interferingObjects, cam, _cachedDisplayPoint, ref hitPoint);

                                        if (hit)
                                        {
                                            // Only hit points are counted and color-audited. The
                                            // audit gets the local point and the flips so it can
                                            // locate the pixel in the texture.
                                            ++playAreaPoints;

                                            // audit color at point
                                            AuditColorUtility.AuditColor(channelInfo.playbackToken, _cachedDisplayPoint, p, FlipX, FlipY);
                                        }
                                    }
                                }

                                // NOTE: This code is scoring overlap based on object corners, so it doesn't make sense to use unclamped
                                // values, including GetDisplayCorners.

                                var displayCorners = EvmevoCamera.GetDisplayCorners();

                                // Computed from the viewport corner points against the display
                                // corners.
                                screenScore = EvmevoMath.CalculateScreenScore(_meshWorldToScreenCornerPoints, displayCorners);
                            }
                        }
                    }
                    // else run the old system
                    else if(_meshFilter != null && _meshFilter.mesh != null)
                    {
                        // Zero here, because this path has no corners to derive an angle from.
                        visibleScore = 0.0;

                        var isInView = false;


                        // Screen rectangle of the mesh, split into RaycastScanWidth by
                        // RaycastScanHeight cells, each sampled at its center.
                        var rect = MeshCalc.DetectEdgesRect(transform, _meshFilter.mesh);

                        // Example: a rect 400 pixels wide with a scan width of 8 gives dw = 50, so
                        // column 0 is sampled at xMin + 25.
                        var dw = rect.width / rayXRes;
                        var dh = rect.height / rayYRes;

                        var pr = cam.pixelRect;

                        var displayCorners = EvmevoCamera.GetDisplayCorners();

                        for (var y = 0; y < rayYRes; ++y)
                        {
                            for (var x = 0; x < rayXRes; ++x)
                            {
                                var cx = (rect.xMin + dw * (x + 0.5f));
                                var cy = (rect.yMin + dh * (y + 0.5f));

                                // The clamped point is used only for the canvas check. The raycast
                                // below uses the unclamped cx and cy.
                                var dcx = Mathf.Clamp(cx, pr.xMin, pr.xMax);
                                var dcy = Mathf.Clamp(cy, pr.yMin, pr.yMax);

                                var point_visible = !CanvasObstructionManager.IsPointBlocked(new Vector2(dcx, dcy), interferingObjects);

                                // only raycast visible points
                                if (point_visible)
                                {
                                    var point = new Vector3();

                                    // isInView is reused here as the hit flag for the current
                                    // cell.
                                    isInView = EvmevoPhysicsUtility.CheckRaycast(transform.gameObject, RaycastLayerMask, interferingObjects, cam, new Vector2(cx, cy), ref point);

                                    if (isInView)
                                    {
                                        ++playAreaPoints;
                                    }
                                }
                            }
                        }
                        // The rect's edges are clamped to the camera's pixel rect before the
                        // overlap score is taken, so parts off screen do not count.
                        var dcxm = Mathf.Clamp(rect.x, pr.xMin, pr.xMax);
                        var dcxM = Mathf.Clamp(rect.x + rect.width, pr.xMin, pr.xMax);
                        var dcym = Mathf.Clamp(rect.y, pr.yMin, pr.yMax);
                        var dcyM = Mathf.Clamp(rect.y + rect.height, pr.yMin, pr.yMax);

                        _meshWorldToScreenCornerPoints.Add(new Vector2(dcxm, dcyM));
                        _meshWorldToScreenCornerPoints.Add(new Vector2(dcxM, dcyM));
                        _meshWorldToScreenCornerPoints.Add(new Vector2(dcxM, dcym));
                        _meshWorldToScreenCornerPoints.Add(new Vector2(dcxm, dcym));

                        screenScore = EvmevoMath.CalculateScreenScore(_meshWorldToScreenCornerPoints, displayCorners);
                    }
                    // get play area point fraction
                    playAreaPointsFraction = playAreaPoints / ((double)(rayXRes * rayYRes)); 
                }
                // Reached even when there is no camera, in which case the default scores are
                // reported.
                PutVisibilities( visibleScore, screenScore, playAreaPointsFraction );
            }
            catch (Exception e)
            {
                // An exception skips PutVisibilities for this call; the error is only logged.
                EvmevoDebug.LogError("Exception while updating visibility stats: " + e);
            }
        }

        internal override bool GetLogoState()
        {
            // Mesh placements always report no logo.
            return false;
        }

        internal override bool GetVisibilityState()
        {
            var visibility = false;

            if (_meshRenderer != null)
            {
                // Renderer.isVisible is true if any camera renders the object, not only
                // EvmevoCamera.ActiveCamera.
                visibility = _meshRenderer.isVisible;
            }
            return visibility;
        }

        internal override void SetPhysicsObject()
        {
            // An existing collider of any type is kept. A MeshCollider is added only when none
            // exists, since physics raycasts hit only colliders.
            var collider = transform.GetComponent<Collider>();

            if(collider == null)
            {
                transform.gameObject.AddComponent<MeshCollider>();
            }
        }

        internal override void SetAudioSource()
        {
            // Passes true to AttachSourceToObject for this game object.
            AudioManager.AttachSourceToObject(transform.gameObject, true);
        }

        internal override void SetRendererEnableState(bool enable)
        {
            // Leave renderer state if already satisfied.
            if (_meshRenderer != null && _meshRenderer.enabled != enable)
                _meshRenderer.enabled = enable;
        }

        internal override void DetectRenderer()
        {
            _meshFilter = transform.GetComponent<MeshFilter>();
            // A MeshRenderer is required, because the next line reads enabled without a null
            // check.
            _meshRenderer = transform.GetComponent<MeshRenderer>();

            // Recorded so the renderer's starting enabled state is known later.
            rendererInitiallyEnabled = _meshRenderer.enabled;
        }

        internal override void DetectMaterial()
        {
            if (_meshRenderer != null)
            {
                if(_targetTexture)
                {
                    // Renderer.materials returns instanced copies, so edits made through
                    // _originalMaterial do not change the shared asset.
                    var mats = _meshRenderer.materials;
                    foreach(var m in mats)
                    {
                        // find shared material
                        if (m.mainTexture != null && m.mainTexture.name == _targetTexture.name)
                        {
                            _originalMaterial = m;
                            break;
                        }
                    }
                }
                else
                {
                    _originalMaterial = _meshRenderer.material;
                }

                // This flag chooses between the shader path and the tiling path in ApplyFlips,
                // ApplyTexture, DetectFlips and RestoreFlips.
                _usingEvmevoShader = ShaderUtility.DetectEvmevoShaderMaterial(_originalMaterial);
            }
        }

        internal override void DetectTexture()
        {
            // With no material the texture stays null, and RestoreTexture then clears the texture.
            if (_originalMaterial != null) _originalTexture = _originalMaterial.mainTexture;
        }

        internal override void DetectScale()
        {
            // World-space baseline used by ApplyShrinkToFit and RestoreScale.
            _originalLossyScale = transform.lossyScale;
        }

        internal override void DetectFlips()
        {
            if(_usingEvmevoShader)
            {
                // Each flag counts as set only when the shader reports exactly 1.
                _originalShaderFlipsX = ShaderUtility.DetectShaderFlipX(_originalMaterial) == 1;
                _originalShaderFlipsY = ShaderUtility.DetectShaderFlipY(_originalMaterial) == 1;
            }
            else
            {
                // Without an Evmevo shader, the flip state is the texture tiling itself. The
                // whole scale is stored so that RestoreFlips can put back both the sign and the
                // magnitude.
                _originalFlips = _originalMaterial.mainTextureScale;
            }
        }

        internal override void DetectCorners()
        {
            try
            {
                if (_meshFilter != null)
                {
                    // MeshFilter.mesh gives this renderer its own mesh instance.
                    Mesh m = _meshFilter.mesh;

                    if (m != null)
                    {
                        if (_evmevoMesh != null)
                        {
                            corners = _evmevoMesh.GetMeshCorners();
                        }
                        else
                        {
                            // The normals decide whether the mesh is a flat plane. If it is, its
                            // local bounding box supplies the four corners.
                            var isFlatMesh = EvmevoMath.IsMeshFlatPlane(m.normals);

                            if (isFlatMesh)
                            {
                                // meshes are built in local space and if in local space they are on some x/y plane....lets get the BB
                                corners = EvmevoMath.GetMeshBoundingBox(m.vertices);

                                // if this is true we are facing the flat plane
                                _meshIsQuad = EvmevoMath.GetFlatMeshDirection(corners).z == 1.0f;
                            }
                            else if(m.name.StartsWith("Cube Instance"))
                            {
                                // its a cube so there cant be any corners, if this is true we are facing any of the cube side that is facing towards camera
                                _meshIsCube = true;
                            }
                            else
                            {
                                EvmevoDebug.LogWarning("Object: \"" + transform.gameObject.name + "\" is not a plane/quad...");

                                ///////////////////////////////////////////////////////////////////////////////
                                // if we alredy have all 4 corners... are not detecting them again so that they dont get displace through frames

                                // read mesh data
                                if (m.isReadable && m.triangles != null)
                                {
                                    // Fallback for other meshes: a vertex referenced fewer than
                                    // three times in the triangle list is taken as a corner. For a
                                    // quad made of triangles 0,1,2 and 2,1,3, the counts are
                                    // 1,2,2,1, so vertices 0 to 3 are chosen.
                                    var meshVertices = m.vertices;

                                    if (meshVertices != null && meshVertices.Length >= 4)
                                    {
                                        // if we have not alredy stored the first 4 corners, lets get em !
                                        if (_cornersI == null)
                                        {
                                            corners = new Vector3[4];
                                            _cornersI = new int[4];

                                            // One counter per vertex, incremented for each time
                                            // the vertex appears in the triangle list.
                                            int[] count = new int[meshVertices.Length];
                                            for (int i = 0; i < meshVertices.Length; i++)
                                            {
                                                count[i] = 0;
                                            }

                                            for (int i = 0; i < m.triangles.Length; i++)
                                            {
                                                count[m.triangles[i]]++;
                                            }

                                            int j = 0;
                                            // Only the first four qualifying vertices, in index
                                            // order, are kept. If fewer than four qualify, the
                                            // remaining slots stay at index 0 and the zero vector.
                                            for (int i = 0; i < count.Length; i++)
                                            {
                                                if (count[i] < 3)
                                                {
                                                    _cornersI[j] = i;
                                                    corners[j] = meshVertices[i];
                                                    j++;
                                                    if (j == 4) break;
                                                }
                                            }
                                        }
                                        // if we already have the first 4 corners just read their values
                                        else
                                        {
                                            // Reads the current positions of the stored vertices,
                                            // so corners follow mesh edits without being selected
                                            // again.
                                            corners[0] = meshVertices[_cornersI[0]];
                                            corners[1] = meshVertices[_cornersI[1]];
                                            corners[2] = meshVertices[_cornersI[2]];
                                            corners[3] = meshVertices[_cornersI[3]];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if(corners != null)
                {
                    // Rebuilt whenever corners exist, including corners kept from an earlier call.
                    _planeRaycastPoints = EvmevoMath.DistributePointsOnPlane(corners);
                }
            }
            catch (Exception e)
            {
                // On an exception, corners may be left partly updated; the error is only logged.
                EvmevoDebug.LogError("Exception while detecting corners: " + e);
            }
        }

        internal override void RestoreScale()
        {
            // Returns the object to the world scale recorded by DetectScale, whatever
            // ApplyShrinkToFit did.
            transform.localScale = EvmevoMath.AdjustLocalScaleToWorldSpace(transform.localScale, transform.lossyScale, _originalLossyScale);
        }

        internal override void RestoreFlips()
        {
            var mtl = GetPlacementMaterial(_meshRenderer);

            if (_usingEvmevoShader)
            {
                // The shader flips are written to the placement material, while the tiling branch
                // below writes to the renderer's instanced material.
                ShaderUtility.ApplyFlips(mtl, _originalShaderFlipsX, _originalShaderFlipsY);
            }
            else
            {
                _meshRenderer.material.mainTextureScale = _originalFlips;
            }
        }

        internal override void RestoreTexture()
        {
            var mtl = GetPlacementMaterial(_meshRenderer);

            if (mtl != null)
            {
                // When no original texture was recorded, the placement material ends up with no
                // main texture.
                if (_originalTexture != null)
                {
                    mtl.mainTexture = _originalTexture;
                }
                else
                {
                    mtl.mainTexture = null;
                }
            }
        }
    }
}
