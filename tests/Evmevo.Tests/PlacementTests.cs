/*
 * Checks how EvmevoAd shows a channel's creative on each kind of target it supports: a
 * MeshRenderer quad, plane or cube, a material tagged as an Evmevo shader, a SpriteRenderer, a UI
 * RawImage, a UI Image, and an EvmevoMesh bent into a curve. Each test builds its target through
 * the Scene helpers, places a channel on it and runs two frames before checking texture, scale and
 * flips. Several tests then disable the placement and check that what it changed has gone back to
 * the target's own values. The red sample creative is twice as wide as it is tall, which is why
 * fitted targets end up half as tall or deep.
 */
using System.Collections.Generic;
using evmevo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Evmevo.Tests
{
    /// <summary>The four kinds of placement, and the EvmevoMesh.</summary>
    public class PlacementTests : Scene
    {
        [Fact]
        public void AQuadShowsTheChannelFittedFlippedAndSwitchedOnAndGetsItsArtBack()
        {
            Start("red.ppm");
            var quad = Primitive(PrimitiveType.Quad, new Vector3(4, 4, 1));
            var renderer = quad.GetComponent<MeshRenderer>();
            // The renderer is switched off first so the check below shows that the placement turns
            // it on when content arrives.
            renderer.enabled = false;
            var ad = Place(quad, new EvmevoChannel { ChannelName = "mesh" });
            // FlipX is set before any frame runs, so it already applies to the first texture
            // shown.
            ad.FlipX = true;
            Engine.Frame(2);

            var material = renderer.sharedMaterial;
            Assert.Equal(Red, ColorOf(material.mainTexture));
            Assert.True(renderer.enabled);
            // Fitting keeps the 4-unit width and halves the height for the 2:1 creative, so 4 by 4
            // becomes 4 by 2.
            Assert.Equal(new Vector3(4, 2, 1), quad.transform.localScale);
            // The native core hands rows from the top, so the vertical flip is inverted.
            Assert.Equal(new Vector2(-1, -1), material.mainTextureScale);

            // Disabling restores the texture, the tiling and the original 4 by 4 scale at once,
            // with no frame run in between.
            ad.enabled = false;
            Assert.Null(material.mainTexture);
            Assert.Equal(Vector2.one, material.mainTextureScale);
            Assert.Equal(new Vector3(4, 4, 1), quad.transform.localScale);
        }

        [Fact]
        public void AnEvmevoShaderMaterialTakesTheFlipsAsPropertiesAndGetsItsOwnBack()
        {
            Start("red.ppm");
            var quad = Primitive(PrimitiveType.Quad, Vector3.one);
            var shared = quad.GetComponent<MeshRenderer>().sharedMaterial;
            // The override tag marks the material as an Evmevo shader material, and the preset
            // _FlipX of 1 is the value that must come back afterwards.
            shared.SetOverrideTag("EvmevoShaderType", "Unlit");
            shared.SetInt("_FlipX", 1);
            var ad = Place(quad, new EvmevoChannel { ChannelName = "shader" });
            Engine.Frame(2);

            var material = quad.GetComponent<MeshRenderer>().sharedMaterial;
            // With such a material the flips go into the _FlipX and _FlipY properties instead of
            // mainTextureScale, which stays at one. FlipX was left at its default here, so the
            // preset 1 is overwritten with 0, and _FlipY is 1 for the top-down rows.
            Assert.Equal(0, material.GetInt("_FlipX"));
            Assert.Equal(1, material.GetInt("_FlipY"));
            Assert.Equal(Vector2.one, material.mainTextureScale);
            Assert.True(material.IsKeywordEnabled("MEDIA_CLASS_IMAGE"));

            // Disabling puts back the material's own values: the preset _FlipX of 1 and _FlipY of
            // 0.
            ad.enabled = false;
            Assert.Equal(1, material.GetInt("_FlipX"));
            Assert.Equal(0, material.GetInt("_FlipY"));
        }

        [Fact]
        public void ShrinkToFitWorksInWorldScaleAndAlongTheFaceOfPlanesAndCubes()
        {
            Start("red.ppm");
            // Under a parent scaled 2 by 2, the quad's local scale of 2 by 2 makes it 4 by 4 in
            // world units, so fitting has to work in world scale.
            var parent = new GameObject("parent");
            parent.transform.localScale = new Vector3(2, 2, 1);
            var quad = Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1));
            quad.transform.SetParent(parent.transform, false);
            var plane = Primitive(PrimitiveType.Plane, new Vector3(0.4f, 1, 0.4f));
            var cube = Primitive(PrimitiveType.Cube, new Vector3(2, 1, 2));
            var kept = Primitive(PrimitiveType.Quad, new Vector3(3, 3, 1));
            // All three fitted targets share one channel, while the kept quad opts out with
            // AllowShrinkToFit false.
            foreach (var fitted in new[] { quad, plane, cube }) Place(fitted, new EvmevoChannel { ChannelName = "fit" });
            Place(kept, new EvmevoChannel { ChannelName = "kept", AllowShrinkToFit = false });
            Engine.Frame(2);

            // World 4 by 4 fits to 4 by 2, which is local 2 by 1 under the parent's factor of 2.
            Assert.Equal(new Vector3(2, 1, 1), quad.transform.localScale);
            // A plane's face lies in X and Z, so its Z halves from 0.4 to 0.2 and Y is left alone.
            Assert.Equal(new Vector3(0.4f, 1, 0.2f), plane.transform.localScale);
            // For this cube the fitted pair is also X and Z, so 2 by 2 becomes 2 by 1 in Z.
            Assert.Equal(new Vector3(2, 1, 1), cube.transform.localScale);
            Assert.Equal(new Vector3(3, 3, 1), kept.transform.localScale);
        }

        [Fact]
        public void ASpriteShowsTheChannelFittedOrStretchedAndGetsItsOwnBack()
        {
            Start("red.ppm");
            var sprite = new GameObject("sprite", typeof(SpriteRenderer));
            sprite.transform.localScale = new Vector3(4, 4, 1);
            var stretched = new GameObject("stretched", typeof(SpriteRenderer));
            stretched.transform.localScale = new Vector3(4, 4, 1);
            // Moved 5 units right so the two sprites, each 4 units wide, do not overlap on screen:
            // one spans -2 to 2 and the other 3 to 7.
            stretched.transform.position = new Vector3(5, 0, 0);
            var renderer = sprite.GetComponent<SpriteRenderer>();
            var ad = Place(sprite, new EvmevoChannel { ChannelName = "sprite" });
            Place(stretched, new EvmevoChannel { ChannelName = "stretched", AllowShrinkToFit = false });
            Engine.Frame(2);

            Assert.Equal(Red, ColorOf(renderer.sprite.texture));
            // A sprite renderer takes the vertical flip through flipY rather than through a
            // texture scale.
            Assert.True(renderer.flipY);
            // A fitted sprite keeps the object's scale, and the creative sits inside the 4 by 4
            // units.
            Assert.Equal(new Vector3(4, 4, 1), sprite.transform.localScale);
            // Without shrink-to-fit, the object's Y scale is doubled to 8 instead.
            Assert.Equal(new Vector3(4, 8, 1), stretched.transform.localScale);
            // The 2:1 creative fits in the 4 by 4 units as 4 by 2.
            Near(8 * PixelsPerUnit * PixelsPerUnit / ScreenArea, ad.Visibility);
            // The whole sprite is on screen with nothing in front of it, so viewability is full.
            Assert.Equal(1, ad.Viewability);

            ad.enabled = false;
            // Disabling removes the sprite the placement assigned and clears the flip it set.
            Assert.Null(renderer.sprite);
            Assert.False(renderer.flipY);
        }

        [Fact]
        public void TheRaycastHooksOpenAndCloseAroundASpritePlacement()
        {
            var calls = new List<string>();
            // The hooks are static, so the test records each call, and the finally block clears
            // them for the tests that follow.
            EvmevoPhysicsUtility.BeginRaycast = go => calls.Add("begin " + go.name);
            EvmevoPhysicsUtility.EndRaycast = go => calls.Add("end " + go.name);
            try
            {
                Start("red.ppm");
                var ad = Place(new GameObject("sprite", typeof(SpriteRenderer)), new EvmevoChannel { ChannelName = "hooks" });
                Engine.Frame();
                ad.enabled = false;
                // One frame gives exactly one begin call and one end call, in that order, each
                // with the placement's GameObject.
                Assert.Equal(new[] { "begin sprite", "end sprite" }, calls);
            }
            finally
            {
                EvmevoPhysicsUtility.BeginRaycast = EvmevoPhysicsUtility.EndRaycast = null;
            }
        }

        [Fact]
        public void ARawImageShowsTheChannelFittedAndFlippedAndGetsItsOwnBack()
        {
            Start("red.ppm");
            // A 400 by 400 RawImage centred on the 1920 by 1080 screen.
            var ui = UI(Canvas(), typeof(RawImage), 960, 540, 400, 400);
            var raw = ui.GetComponent<RawImage>();
            var ad = Place(ui, new EvmevoChannel { ChannelName = "raw" });
            Engine.Frame(2);

            Assert.Equal(Red, ColorOf(raw.texture));
            // The RawImage is fitted through its transform: a Y scale of 0.5 makes it 400 by 200
            // for the 2:1 creative, and that is the area the visibility below counts.
            Assert.Equal(new Vector3(1, 0.5f, 1), ui.transform.localScale);
            // Its vertical flip is a negative uvRect height.
            Assert.Equal(-1, raw.uvRect.height);
            Near(400 * 200 / ScreenArea, ad.Visibility);
            Assert.Equal(1, ad.Viewability);
            Assert.Equal(0, ad.Angle);

            ad.enabled = false;
            Assert.Null(raw.texture);
            Assert.Equal(Vector3.one, ui.transform.localScale);
            Assert.Equal(1, raw.uvRect.height);
        }

        [Fact]
        public void AnImageShowsTheChannelFittedAndFlippedAndGetsItsOwnBack()
        {
            Start("red.ppm");
            var ui = UI(Canvas(), typeof(Image), 960, 540, 400, 400);
            var image = ui.GetComponent<Image>();
            var ad = Place(ui, new EvmevoChannel { ChannelName = "image" });
            Engine.Frame(2);

            Assert.Equal(Red, ColorOf(image.sprite.texture));
            // An Image takes both the fit and the vertical flip in its Y scale: 0.5 for the 2:1
            // creative, negated for the flip.
            Assert.Equal(new Vector3(1, -0.5f, 1), ui.transform.localScale);
            Near(400 * 200 / ScreenArea, ad.Visibility);

            ad.enabled = false;
            // After disabling, the image holds a sprite on a texture one pixel wide rather than
            // the creative.
            Assert.Equal(1, image.sprite.texture.width);
            Assert.Equal(Vector3.one, ui.transform.localScale);
        }

        [Fact]
        public void ACurvedMeshGivesItsOuterCornersAndNetAngleAndKeepsItsScale()
        {
            Start("red.ppm");
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            // The object is inactive while EvmevoMesh and the placement are added and set up, so
            // the curve settings and the 30-degree turn are all in place when it is switched on.
            go.SetActive(false);
            var mesh = go.AddComponent<EvmevoMesh>();
            mesh.MeshType = EvmevoMeshType.Curved;
            mesh.SegmentCount = 4;
            mesh.CurveAngle = 90;
            var ad = Place(go, new EvmevoChannel { ChannelName = "curved" });
            go.transform.rotation = Quaternion.Euler(0, 30, 0);
            go.SetActive(true);
            Engine.Frame(2);

            // One unit of width is a quarter circle of radius 2 / pi; the edges come toward the viewer.
            float r = 2 / (float)System.Math.PI, x = r * Mathf.Sin(Mathf.Deg2Rad * 45), z = -r * (1 - Mathf.Cos(Mathf.Deg2Rad * 45));
            // With r about 0.6366, the corners are at x about ±0.4502 and z about -0.1865, top row
            // at y 0.5 and then bottom row at y -0.5, without the 30-degree turn applied.
            Assert.Equal(new[] { new Vector3(-x, 0.5f, z), new Vector3(x, 0.5f, z), new Vector3(-x, -0.5f, z), new Vector3(x, -0.5f, z) }, mesh.GetMeshCorners());
            // The net angle follows the 30-degree turn to within half a degree.
            Assert.InRange(ad.Angle, 29.5, 30.5);
            Assert.Equal(1, ad.Viewability);
            // Unlike the flat targets, the curved mesh keeps its scale and is not resized for the
            // creative.
            Assert.Equal(Vector3.one, go.transform.localScale);
        }

        [Fact]
        public void ASpriteAndAnImageShownOnlyForTheAdAreHiddenAgainWhenTheChannelGoesEmpty()
        {
            Start("red.ppm");
            var renderer = new GameObject("sprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            var image = UI(Canvas(), typeof(Image), 960, 540, 400, 400).GetComponent<Image>();
            // Both start switched off, so it is the placement that turns them on.
            renderer.enabled = image.enabled = false;
            var sprite = Place(renderer.gameObject, new EvmevoChannel { ChannelName = "sprite" });
            var ui = Place(image.gameObject, new EvmevoChannel { ChannelName = "image" });
            Engine.Frame(2);
            Assert.True(renderer.enabled && image.enabled);

            // Both placements are reset to the tag none, and two frames let the empty channel take
            // effect.
            sprite.ResetTags("none");
            ui.ResetTags("none");
            Engine.Frame(2);
            // The sprite placement counts one empty, and both targets are switched off again
            // because they were off before the ad.
            Assert.Equal(1, sprite.Empties);
            Assert.False(renderer.enabled);
            Assert.False(image.enabled);
        }

        [Fact]
        public void DestroyingAPlacementWithAnEvmevoShaderMaterialLogsNothing()
        {
            Start("red.ppm");
            var quad = Primitive(PrimitiveType.Quad, Vector3.one);
            quad.GetComponent<MeshRenderer>().sharedMaterial.SetOverrideTag("EvmevoShaderType", "Unlit");
            Place(quad, new EvmevoChannel { ChannelName = "destroyed" });
            Engine.Frame(2);

            // Destroying the object while its Evmevo shader material is in use must not add any
            // log entry during the teardown frame.
            Object.Destroy(quad);
            Engine.Frame();
            Assert.Empty(Logs);
        }
    }
}
