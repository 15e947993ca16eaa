/*
 * Xunit tests of EvmevoCore's states and of fallback clips, run through the Scene base class.
 * Start or StartWithConfig sets what is served, Place adds a channel to a quad, and Engine.Frame,
 * Seconds and Engine.SetApplicationPause move the scene on. The checks read EvmevoCore.State,
 * placement flags, counters, textures and stats text.
 */
using System;
using System.Collections.Generic;
using evmevo;
using UnityEngine;
using Xunit;

namespace Evmevo.Tests
{
    /// <summary>The core, and the fallback paths.</summary>
    public class CoreTests : Scene
    {
        [Fact]
        public void PlacementsWaitForTheCoreThenShowTheChannel()
        {
            Start("red.ppm");
            var quad = Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1));
            var ad = Place(quad, new EvmevoChannel { ChannelName = "start" });
            // Right after Place the core is still INIT. One frame brings RUNNING and initializes
            // the placement, and the texture appears on the second frame.
            Assert.Equal(SDKState.INIT, EvmevoCore.State);
            Assert.False(ad.Initialized);

            Engine.Frame();
            Assert.Equal(SDKState.RUNNING, EvmevoCore.State);
            Assert.True(ad.Initialized);

            Engine.Frame();
            Assert.Equal(Red, ColorOf(MeshTexture(quad)));
        }

        [Fact]
        public void APausedApplicationHoldsTheCoreAndItsImpressions()
        {
            Start("blue.ppm");
            var ad = Place(Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1)), new EvmevoChannel { ChannelName = "pause" });
            Engine.Frame(2);

            // Two paused seconds count no impression, and the state is PAUSED; one impression
            // arrives within 1.5 seconds of resuming.
            Engine.SetApplicationPause(true);
            Seconds(2);
            Assert.Equal(SDKState.PAUSED, EvmevoCore.State);
            Assert.Equal(0, ad.Impressions);

            Engine.SetApplicationPause(false);
            Seconds(1.5f);
            Assert.Equal(SDKState.RUNNING, EvmevoCore.State);
            Assert.Equal(1, ad.Impressions);
        }

        [Fact]
        public void SwitchingTheNativeCoreOffRestoresTheArtAndOnAgainBringsThePlacementBack()
        {
            Start("red.ppm");
            var quad = Primitive(PrimitiveType.Quad, Vector3.one);
            // The quad's own texture must come back as the very same object once the native core
            // is off. The channel's texture returns when the core is on again.
            var art = new Texture2D(4, 4);
            quad.GetComponent<MeshRenderer>().sharedMaterial.mainTexture = art;
            var ad = Place(quad, new EvmevoChannel { ChannelName = "switch" });
            Engine.Frame(2);
            Assert.Equal(Red, ColorOf(MeshTexture(quad)));

            EvmevoNative.SetEnabled(false);
            Engine.Frame();
            Assert.Equal(SDKState.Stopped, EvmevoCore.State);
            Assert.False(ad.Initialized);
            Assert.Same(art, MeshTexture(quad));

            EvmevoNative.SetEnabled(true);
            Engine.Frame(2);
            Assert.Equal(SDKState.RUNNING, EvmevoCore.State);
            Assert.True(ad.Initialized);
            Assert.Equal(Red, ColorOf(MeshTexture(quad)));
        }

        [Fact]
        public void AnEmptyChannelCountsEmptiesAndPlaysItsFallbackClipNotFromLogic()
        {
            Start("red.ppm");
            var quad = Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1));
            // With no images allowed and only red.ppm served, the channel is empty. Empty fires
            // first, then the house.ppm fallback plays, and the stats mark it FALLBACK.
            var ad = Place(quad, new EvmevoChannel { ChannelName = "videos only", AllowsImages = false, FallbackClipPath = "house.ppm" });
            quad.AddComponent<EvmevoStats>();
            var fired = Record(ad);
            Engine.Frame(3);

            Assert.Equal(new[] { "Empty", "Init", "Started" }, fired);
            Assert.Equal(1, ad.Empties);
            Assert.Equal(House, ColorOf(MeshTexture(quad)));
            Assert.Contains(">FALLBACK<", StatsText());
        }

        [Fact]
        public void ASlowServiceLetsTheFallbackClipPlayAfterFallbackTimeoutAndZeroNeverRunsOut()
        {
            // The config adds firstServeSeconds 3 to Limits. Timed shows its fallback between 0.8
            // and 1.3 seconds, past its FallbackTimeout of 1, while never, with no FallbackTimeout
            // set, still shows nothing.
            StartWithConfig("{" + Limits + ",\"firstServeSeconds\":3}", "red.ppm");
            var timed = Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1));
            Place(timed, new EvmevoChannel { ChannelName = "timed", FallbackClipPath = "house.ppm", FallbackTimeout = 1 });
            var never = Primitive(PrimitiveType.Quad, Vector3.one);
            Place(never, new EvmevoChannel { ChannelName = "never", FallbackClipPath = "house.ppm" });

            Seconds(0.8f);
            Assert.Null(MeshTexture(timed));

            Seconds(0.5f);
            Assert.Equal(House, ColorOf(MeshTexture(timed)));
            Assert.Null(MeshTexture(never));
        }

        [Fact]
        public void ABrokenConfigurationRaisesOnConfigErrorAndThePlacementFallsBack()
        {
            var errors = new List<string>();
            Action<string> onError = errors.Add;
            // OnConfigError is static, so the handler is removed in finally to keep it from seeing
            // later tests.
            EvmevoCore.OnConfigError += onError;
            try
            {
                // The config text is cut off mid-object, so it cannot parse; the placement still
                // ends on its house.ppm fallback.
                StartWithConfig("{ \"maxAngle\": ", "red.ppm");
                var quad = Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1));
                Place(quad, new EvmevoChannel { ChannelName = "broken", FallbackClipPath = "house.ppm" });
                Engine.Frame(3);

                Assert.NotEmpty(errors);
                Assert.Equal(House, ColorOf(MeshTexture(quad)));
            }
            finally
            {
                EvmevoCore.OnConfigError -= onError;
            }
        }
    }
}
