/*
 * Tests EvmevoStats by reading back what it drew through GUI in the last frame. One test checks
 * the text labels and the two bars after 1.5 seconds of a blue image. The other moves, scales and
 * covers one quad frame by frame, stepping its state through OK, BAD ANGLE, TOO SMALL, HIDDEN and
 * PAUSED, and ends with nothing drawn once the quad is off screen.
 */
using System.Linq;
using evmevo;
using UnityEngine;
using Xunit;

namespace Evmevo.Tests
{
    /// <summary>The stats overlay.</summary>
    public class StatsTests : Scene
    {
        [Fact]
        public void TheOverlayDrawsThePlacementAndChannelFiguresAndTheTwoBars()
        {
            Start("blue.ppm");
            var quad = Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1));
            Place(quad, new EvmevoChannel { ChannelName = "stats" });
            quad.AddComponent<EvmevoStats>();
            // 1.5 seconds is past the one-second impression time but short of the 5-second image
            // time.
            Seconds(1.5f);

            var text = StatsText();
            foreach (var part in new[] { "Placement: Quad", "Type: ", ">Dynamic<", "State: ", ">OK<", "Angle: ", ">0.0<", "Visiblity: ", "Viewability: ", ">100.0%<",
                "Impressions: ", "Empties: ", "Channel: stats", "Total Impressions: ", "Total Empties: " })
            {
                Assert.Contains(part, text);
            }

            // The track and the fill of the playback bar, then of the impression bar.
            var bars = GUI.drawn.Where(d => d.texture != null).ToList();
            Assert.Equal(4, bars.Count);
            // The playback fill is 1.5 of 5 seconds, so 0.3 of its track.
            Assert.Equal(0.3, bars[1].rect.width / bars[0].rect.width, 1);
            // The impression fill spans its whole track and is green once the impression has been
            // counted.
            Assert.Equal(bars[2].rect.width, bars[3].rect.width);
            Assert.Equal(Color.green, bars[3].color);
            Assert.True(bars[0].rect.y > bars[2].rect.y);
        }

        [Fact]
        public void TheStateTellsWhichLimitFailsAndNothingIsDrawnOffScreenOrUninitialized()
        {
            Start("blue.ppm");
            // Stats on an object with no channel set draw no text, so only the placed quad's line
            // is counted below.
            new GameObject("no channel", typeof(EvmevoAd), typeof(EvmevoStats), typeof(SpriteRenderer));
            var quad = Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1));
            Place(quad, new EvmevoChannel { ChannelName = "states" });
            quad.AddComponent<EvmevoStats>();
            Engine.Frame(2);
            Assert.Equal(1, GUI.drawn.Count(d => d.text != null));
            Assert.Contains(">OK<", StatsText());

            // At 6 by 6 the quad stays well above the 0.01 screen share even when turned, so the
            // 70-degree turn, past the 60-degree limit, is the only thing that fails.
            quad.transform.localScale = new Vector3(6, 6, 1);
            quad.transform.rotation = Quaternion.Euler(0, 70, 0);
            Engine.Frame();
            Assert.Contains(">BAD ANGLE<", StatsText());

            quad.transform.rotation = Quaternion.identity;
            // At 0.2 by 0.2 the quad covers about 0.04 × 93.5² ≈ 350 pixels, far under the 20,736
            // pixels that make 0.01 of the screen.
            quad.transform.localScale = new Vector3(0.2f, 0.2f, 1);
            Engine.Frame();
            Assert.Contains(">TOO SMALL<", StatsText());

            quad.transform.localScale = new Vector3(2, 2, 1);
            var cube = Primitive(PrimitiveType.Cube, new Vector3(3, 3, 1));
            // The 3 by 3 cube at z -5 is nearer the camera and covers the whole quad, and the
            // blocking object's name appears in the drawn text.
            cube.transform.position = new Vector3(0, 0, -5);
            Engine.Frame();
            Assert.Contains(">HIDDEN<", StatsText());
            Assert.Contains("Cube", GUI.drawn.Last(d => d.text != null).text);

            Engine.SetApplicationPause(true);
            Engine.Frame();
            Assert.Contains(">PAUSED<", StatsText());

            // At x 40 the quad is far off screen, and nothing at all is drawn.
            quad.transform.position = new Vector3(40, 0, 0);
            Engine.Frame();
            Assert.Empty(GUI.drawn);
        }
    }
}
