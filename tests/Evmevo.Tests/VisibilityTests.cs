/*
 * Tests how a placement measures its angle to the camera, its share of the screen and how much of
 * it is unblocked. Quad places a 2 by 2 quad at a world position, optionally turned about Y; with
 * the camera 10 units away, such a quad spans about 187 pixels a side. The tests cover quads that
 * face the camera, are turned away or are off screen, blocking by a cube and by UI over a quad, a
 * cube and a sprite, and which objects are reported as interfering.
 */
using evmevo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Evmevo.Tests
{
    /// <summary>Angle, visibility, viewability and what blocks a placement.</summary>
    public class VisibilityTests : Scene
    {
        private EvmevoAd Quad(string channel, Vector3 position, float turn = 0)
        {
            var quad = Primitive(PrimitiveType.Quad, new Vector3(2, 2, 1));
            quad.transform.position = position;
            quad.transform.rotation = Quaternion.Euler(0, turn, 0);
            return Place(quad, new EvmevoChannel { ChannelName = channel });
        }

        [Fact]
        public void AQuadFacingTheCameraCountsItsShareOfTheScreenAndIsFullyViewable()
        {
            Start("blue.ppm");
            var ad = Quad("facing", Vector3.zero);
            Engine.Frame(2);

            Assert.Equal(0, ad.Angle, 3);
            // 2 by 2 units at 93.53 pixels a unit is about 34,990 pixels, or about 0.0169 of the
            // screen.
            Near(4 * PixelsPerUnit * PixelsPerUnit / ScreenArea, ad.Visibility);
            Assert.Equal(1, ad.Viewability);
            Assert.Empty(ad.GetInterferingColliders());
        }

        [Fact]
        public void TheAngleFollowsTheTurnAndAPlacementTurnedAwayIsNotInView()
        {
            Start("blue.ppm");
            var turned = Quad("turned", Vector3.zero, 60);
            // Raised to y 3.5 so it stays on screen without overlapping the turned quad, and
            // turned 180 degrees to face away.
            var away = Quad("away", new Vector3(0, 3.5f, 0), 180);
            Engine.Frame(2);

            Assert.Equal(60, turned.Angle, 1);
            Assert.Equal(1, turned.Viewability);
            Assert.InRange(away.Angle, 150, 180);
            Assert.Equal(0, away.Visibility);
            Assert.Equal(0, away.Viewability);
        }

        [Fact]
        public void OnlyTheShareOnTheScreenCountsAndAPlacementOffItHasNoVisibility()
        {
            Start("blue.ppm");
            // Centred on the left screen edge, 960 pixels from the middle, so half its area is on
            // screen.
            var half = Quad("half", new Vector3(-960 / PixelsPerUnit, 0, 0));
            // 30 units is about 2,800 pixels from the middle, far past the screen edge.
            var off = Quad("off", new Vector3(30, 0, 0));
            Seconds(2);

            Near(2 * PixelsPerUnit * PixelsPerUnit / ScreenArea, half.Visibility);
            Assert.Equal(0, off.Visibility);
            Assert.Equal(0, off.Viewability);
            // Two seconds spent off screen do not count toward an impression.
            Assert.Equal(0, off.Impressions);
        }

        [Fact]
        public void ACubeBetweenTheCameraAndTheQuadBlocksPartOfItAndIsListed()
        {
            Start("blue.ppm");
            var ad = Quad("blocked", Vector3.zero);
            var cube = Primitive(PrimitiveType.Cube, new Vector3(0.5f, 0.5f, 0.5f));
            // Halfway to the camera, the half-unit cube covers roughly a quarter of the quad's
            // image, which leaves viewability between 0.5 and 0.9.
            cube.transform.position = new Vector3(0, 0, -5);
            Engine.Frame(2);

            Assert.InRange(ad.Viewability, 0.5, 0.9);
            Assert.Equal(new[] { cube }, ad.GetInterferingColliders());
        }

        [Fact]
        public void UIOverTheQuadBlocksItButTheRectOfAUIPlacementDoesNot()
        {
            Start("blue.ppm");
            var ad = Quad("covered", Vector3.zero);
            var canvas = Canvas();
            // The cover spans pixels 910 to 950, inside the quad's span of about 866 to 1054.
            var cover = UI(canvas, typeof(Image), 930, 540, 40, 40);
            // This RawImage also lies over the quad, but as a placement it is not counted as
            // blocking.
            Place(UI(canvas, typeof(RawImage), 1000, 540, 40, 40), new EvmevoChannel { ChannelName = "ui" });
            Engine.Frame(2);

            Assert.Equal(0.96, ad.Viewability, 5);
            Assert.Equal(new[] { cover }, ad.GetInterferingColliders());
        }

        [Fact]
        public void UIOverHalfACubeBlocksHalfOfItAndIsListed()
        {
            Start("blue.ppm");
            var ad = Place(Primitive(PrimitiveType.Cube, new Vector3(2, 2, 2)), new EvmevoChannel { ChannelName = "cube" });
            // The cover fills the left half of the screen, 0 to 960 pixels, and the cube is
            // centred at 960.
            var cover = UI(Canvas(), typeof(Image), 480, 540, 960, 1080);
            Engine.Frame(2);

            Assert.Equal(0.5, ad.Viewability, 5);
            Assert.Equal(new[] { cover }, ad.GetInterferingColliders());
        }

        [Fact]
        public void UIOverTheLeftFifthOfASpriteBlocksTwoColumnsOfItsGrid()
        {
            Start("red.ppm");
            var sprite = new GameObject("sprite", typeof(SpriteRenderer));
            sprite.transform.localScale = new Vector3(4, 4, 1);
            var ad = Place(sprite, new EvmevoChannel { ChannelName = "sprite" });
            // The 4 by 2 units of the creative span 773 to 1147 pixels; the first two columns lie left of 850.
            var cover = UI(Canvas(), typeof(Image), 425, 540, 850, 1080);
            Engine.Frame(2);

            Assert.Equal(0.8, ad.Viewability, 5);
            Assert.Equal(new[] { cover }, ad.GetInterferingColliders());
        }
    }
}
