/*
 * Tests RawImageAnimatedTexture, which places a channel on a RawImage by way of an AnimatedTexture
 * on a hidden quad object. The Older helper builds a centred 400 by 400 RawImage with an Evmevo
 * shader material. It adds the component while the object is inactive, so the set-up callback can
 * assign delegates and serialized fields before the component starts. The tests check callback
 * order, fit and flip, interaction, and the errors logged for a bare base class or a missing
 * RawImage.
 */
using System;
using System.Collections.Generic;
using evmevo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Evmevo.Tests
{
    /// <summary>The older RawImage component and the AnimatedTexture on its hidden quad.</summary>
    public class RawImageAnimatedTextureTests : Scene
    {
        /// <summary>A 400 by 400 RawImage in mid-screen, with an Evmevo shader material, set up before it starts.</summary>
        private static RawImageAnimatedTexture Older(Action<RawImageAnimatedTexture> setUp)
        {
            var ui = UI(Canvas(), typeof(RawImage), 960, 540, 400, 400);
            var material = new Material(Shader.Find("Evmevo/Unlit"));
            material.SetOverrideTag("EvmevoShaderType", "Unlit");
            ui.GetComponent<RawImage>().material = material;
            // Deactivated so the component added next does not start until setUp has run.
            ui.SetActive(false);
            var older = ui.AddComponent<RawImageAnimatedTexture>();
            setUp(older);
            ui.SetActive(true);
            return older;
        }

        private class WithoutCallbacks : RawImageAnimatedTextureBase
        {
            private void OnEnable() { InitializeBase(); }
        }

        [Fact]
        public void TheRawImageShowsTheChannelFittedAndFlippedAndGetsItsScaleBack()
        {
            Start("red.ppm");
            var calls = new List<string>();
            var older = Older(o =>
            {
                o.onPlaybackInitiatedDelegate = () => calls.Add("Init");
                o.onPlaybackMediaInfoDelegate = (path, mediaClass, width, height) => calls.Add("MediaInfo " + mediaClass + " " + width + "x" + height);
                o.onPlaybackStartedDelegate = () => calls.Add("Started");
            });
            var raw = older.GetComponent<RawImage>();
            Engine.Frame(3);

            // The callbacks fire in this order: init, then the media info for the 64 by 32
            // creative with media class 0, then started.
            Assert.Equal(new[] { "Init", "MediaInfo 0 64x32", "Started" }, calls);
            Assert.Equal(Red, ColorOf(raw.texture));
            Assert.Equal(new Vector3(1, 0.5f, 1), older.transform.localScale);
            Assert.Equal(-1, raw.uvRect.height);
            Near(400 * 200 / ScreenArea, older.animatedTexture.Visibility);
            Assert.Equal(1, older.animatedTexture.Viewability);
            Assert.StartsWith("{", older.channelName);

            var quad = older.animatedTexture.gameObject;
            older.enabled = false;
            Engine.Frame();
            // After a frame the hidden quad's GameObject has been destroyed, which Unity's object
            // comparison reports as false.
            Assert.False(quad);
            Assert.Equal(Vector3.one, older.transform.localScale);
        }

        [Fact]
        public void WithoutFitOrFlipTheRawImageKeepsItsShapeIsSwitchedOnForContentAndInteracts()
        {
            Start("red.ppm");
            var maximized = 0;
            var older = Older(o =>
            {
                // FromJsonOverwrite sets the serialized fields the way an inspector would: the
                // RawImage is switched on for content, interaction is allowed, and there is no fit
                // and no vertical flip.
                JsonUtility.FromJsonOverwrite("{\"enablesRawImage\":true,\"allowsInteractive\":true,\"shrinkToFitAspectRatio\":false,\"flipY\":false}", o);
                o.onPlaybackMaximizeDelegate = () => maximized++;
                o.GetComponent<RawImage>().enabled = false;
            });
            var raw = older.GetComponent<RawImage>();
            Engine.Frame(2);

            Assert.True(raw.enabled);
            Assert.Equal(Vector3.one, older.transform.localScale);
            // Without fit the scale stays at one, and without the flip the uvRect height stays at
            // 1.
            Assert.Equal(1, raw.uvRect.height);

            older.Interact();
            older.Interact(new Vector2(0.5f, 0.5f));
            Engine.Frame();
            // Each form of Interact, with a point and without one, raises the maximize callback
            // once.
            Assert.Equal(2, maximized);
        }

        [Fact]
        public void AMissingCallbackDeactivatesTheObjectAndAMissingRawImageIsReported()
        {
            Start("red.ppm");
            var canvas = Canvas();
            var bare = UI(canvas, typeof(RawImage), 960, 540, 100, 100);
            // The bare base class deactivates its object as soon as it is added to an active
            // object, and logs that the derived component should be used.
            bare.AddComponent<WithoutCallbacks>();
            Assert.False(bare.activeSelf);
            Assert.Contains(Logs, l => l.Contains("Please Use Raw Image Animated Texture component"));

            var noImage = new GameObject("no image", typeof(RectTransform));
            noImage.transform.SetParent(canvas.transform);
            // There is no RawImage on this object, so the component logs an error and creates no
            // AnimatedTexture.
            noImage.AddComponent<RawImageAnimatedTexture>();
            Assert.Contains(Logs, l => l.Contains("UI Game object must be a RawImage type"));
            Assert.Null(noImage.GetComponent<RawImageAnimatedTexture>().animatedTexture);
        }
    }
}
