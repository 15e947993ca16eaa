/*
 * Xunit tests that run evmevo channels on quads through the Scene base class. Each test calls
 * Start with media names, places EvmevoChannel settings with Place, and moves time on with Seconds
 * or Engine.Frame. It then checks the event names gathered by Record, impression counts, textures,
 * stats text, audio and logs. Several tests give two placements one ChannelName to check that they
 * share one channel instance.
 */
using System;
using System.Linq;
using evmevo;
using UnityEngine;
using Xunit;

namespace Evmevo.Tests
{
    /// <summary>Playback and impressions, channel set-up, channel calls and audio.</summary>
    public class ChannelTests : Scene
    {
        [Fact]
        public void PlaybackEventsAndAnImpressionWhileInViewButNoneWhileTurnedAway()
        {
            Start("blue.ppm");
            var seen = Place(Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1)), new EvmevoChannel { ChannelName = "seen" });
            var away = Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1));
            away.transform.position = new Vector3(0, 3.5f, 0);
            away.transform.rotation = Quaternion.Euler(0, 180, 0);
            var unseen = Place(away, new EvmevoChannel { ChannelName = "unseen" });
            // Only the events of the seen placement are recorded, in the order they fire.
            var fired = Record(seen);

            Seconds(1.5f);
            Assert.Equal(new[] { "Init", "Started", "Impression" }, fired);
            Assert.Equal(1, seen.Impressions);
            Assert.Equal(0, unseen.Impressions);
            Assert.Equal(1f, seen.ImpressionFullness);
            // 1.5 seconds of the 5 second image is 0.3 of it; the lower bound leaves room for time
            // passed before playback started.
            Assert.InRange(seen.PlaybackFullness, 0.25f, 0.3f);

            // The 5 second image completes, and the next one starts counting toward its impression.
            Seconds(4);
            Assert.Equal(new[] { "Init", "Started", "Impression", "Complete", "Init", "Started" }, fired);
            Assert.InRange(seen.ImpressionFullness, 0.1f, 0.9f);
        }

        [Fact]
        public void PlacementsWithOneChannelNameShareOneInstanceAndItsTotals()
        {
            Start("blue.ppm");
            var left = Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1));
            left.transform.position = new Vector3(-3, 0, 0);
            var right = Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1));
            right.transform.position = new Vector3(3, 0, 0);
            var a = Place(left, new EvmevoChannel { ChannelName = "shared" });
            var b = Place(right, new EvmevoChannel { ChannelName = "shared" });
            var fired = Record(a);
            // The stats component is what StatsText reads below.
            left.AddComponent<EvmevoStats>();

            Seconds(1.5f);
            Assert.Equal(a.ChannelID, b.ChannelID);
            Assert.Same(MeshTexture(left), MeshTexture(right));
            Assert.Equal(1, a.Impressions);
            Assert.Equal(1, b.Impressions);
            // Each placement reports one impression and the total is also one, so the shared
            // instance counts it once, not once per placement.
            Assert.Contains("Total Impressions: </color><color=#00FF00FF>1<", StatsText());

            // The instance outlives one of its placements.
            b.enabled = false;
            Seconds(4);
            Assert.Equal(2, fired.Count(e => e == "Started"));
        }

        [Fact]
        public void AnInspectorAssetIsCopiedAndAnEmptyChannelNameBecomesARandomOne()
        {
            Start("red.ppm");
            var asset = ScriptableObject.CreateInstance<EvmevoChannelSO>();
            var fromAsset = Primitive(PrimitiveType.Quad, Vector3.one).AddComponent<EvmevoAd>();
            // The asset's ChannelName stays empty, so the component has to make its own name.
            fromAsset.EvmevoChannel = asset;
            var fromCode = Place(Primitive(PrimitiveType.Quad, Vector3.one), new EvmevoChannel());
            Engine.Frame(2);

            Assert.True(fromAsset.Initialized);
            Assert.Equal("", asset.ChannelData.ChannelName);
            var name = fromCode.GetEvmevoChannelCopy().ChannelName;
            // A random name is eight letters or digits in braces, such as {a1B2c3D4}.
            Assert.Matches("^\\{[0-9a-zA-Z]{8}\\}$", name);
            Assert.NotEqual(fromAsset.ChannelID, fromCode.ChannelID);

            // GetEvmevoChannelCopy hands out a copy each time, so changing it leaves the
            // placement's name as it was.
            fromCode.GetEvmevoChannelCopy().ChannelName = "changed";
            Assert.Equal(name, fromCode.GetEvmevoChannelCopy().ChannelName);
        }

        [Fact]
        public void ResyncAndResetTagsReachTheNativeCore()
        {
            // With blue then red served, Resync moves to red. ResetTags("blue") brings blue back,
            // blue stays after the next Resync, and ChannelTags now reads blue.
            Start("blue.ppm", "red.ppm");
            var quad = Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1));
            var ad = Place(quad, new EvmevoChannel { ChannelName = "calls" });
            Engine.Frame(2);
            Assert.Equal(Blue, ColorOf(MeshTexture(quad)));

            ad.Resync();
            Engine.Frame();
            Assert.Equal(Red, ColorOf(MeshTexture(quad)));

            ad.ResetTags("blue");
            Engine.Frame();
            Assert.Equal(Blue, ColorOf(MeshTexture(quad)));
            ad.Resync();
            Engine.Frame();
            Assert.Equal(Blue, ColorOf(MeshTexture(quad)));
            Assert.Equal("blue", ad.GetEvmevoChannelCopy().ChannelTags);
        }

        [Fact]
        public void InteractMaximizesAnInteractiveChannelAndOnlyWarnsOnAnother()
        {
            Start("blue.ppm");
            var open = Place(Primitive(PrimitiveType.Quad, Vector3.one), new EvmevoChannel { ChannelName = "open", AllowsInteractive = true });
            var shut = Place(Primitive(PrimitiveType.Quad, Vector3.one), new EvmevoChannel { ChannelName = "shut" });
            var openFired = Record(open);
            var shutFired = Record(shut);
            Engine.Frame(2);

            // Both calls, with and without a hit point, fire Maximize on the interactive channel;
            // the call on shut fires nothing and only logs a warning.
            open.Interact("quad");
            open.Interact("quad", new Vector2(0.5f, 0.5f));
            shut.Interact("quad");
            Engine.Frame();

            Assert.Equal(2, openFired.Count(e => e == "Maximize"));
            Assert.DoesNotContain("Maximize", shutFired);
            Assert.Contains(Logs, l => l.Contains("not allowed to interact"));
        }

        [Fact]
        public void AnAudioChannelPlaysTheVideosSoundThroughTheEngine()
        {
            // Only the AllowAudioSupport channel gets an AudioSource. It plays fully 3D
            // (spatialBlend 1), with at least one sample above 0.3 in magnitude on channel 0.
            Start("spot");
            var loud = Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1));
            Place(loud, new EvmevoChannel { ChannelName = "loud", AllowAudioSupport = true });
            var silent = Primitive(PrimitiveType.Quad, Vector3.one);
            Place(silent, new EvmevoChannel { ChannelName = "silent" });
            Engine.Frame(3);

            Assert.Equal(Green, ColorOf(MeshTexture(loud)));
            var source = loud.GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            Assert.Equal(1, source.spatialBlend);
            var samples = new float[Engine.AudioBufferFrames];
            source.GetOutputData(samples, 0);
            Assert.Contains(samples, s => Math.Abs(s) > 0.3f);
            Assert.Null(silent.GetComponent<AudioSource>());
        }

        [Fact]
        public void APlacementSwitchedOffGetsNoEventFromItsSharedChannelAndOnAgainGetsEachOnce()
        {
            Start("blue.ppm");
            var quad = Primitive(PrimitiveType.Quad, Vector3.one);
            var a = Place(quad, new EvmevoChannel { ChannelName = "shared" });
            var b = Place(Primitive(PrimitiveType.Quad, Vector3.one), new EvmevoChannel { ChannelName = "shared" });
            var fired = Record(a);
            Engine.Frame(2);

            // Switching a and its renderer off, then resyncing the shared channel through b, must
            // send a no event and leave the renderer off.
            a.enabled = false;
            quad.GetComponent<MeshRenderer>().enabled = false;
            fired.Clear();
            b.Resync();
            Engine.Frame();
            Assert.Empty(fired);
            Assert.False(quad.GetComponent<MeshRenderer>().enabled);

            // Once back on, a gets Init and Started exactly once each from the next Resync.
            a.enabled = true;
            Engine.Frame();
            fired.Clear();
            b.Resync();
            Engine.Frame();
            Assert.Equal(new[] { "Init", "Started" }, fired);
        }
    }
}
