/*
 * Tests the drawing of graph elements by rendering each onto a 100 by 100 blue bitmap and
 * measuring where pixels of a given colour fall. Bounds finds the box around every matching pixel,
 * IsColor tolerates near matches, and AssertBounds allows each edge a three-pixel error.
 */
using System.Drawing;
using MelnoRix;
using Xunit;

namespace Tests
{
    public class DrawingTests
    {
        private static Bitmap Render(DicomGraphElement element)
        {
            var bitmap = new Bitmap(100, 100);
            // Disposing the Graphics before returning makes sure the drawing is finished; callers
            // dispose the bitmap.
            using (var graphics = Graphics.FromImage(bitmap))
            {
                // A known background lets untouched pixels be told apart from drawn colours such
                // as yellow.
                graphics.Clear(Color.Blue);
                element.Draw(graphics);
            }
            return bitmap;
        }

        /// <summary>
        /// Each channel may differ by up to 39, so a pixel of 230, 230, 10 still counts as yellow.
        /// </summary>
        private static bool IsColor(Color pixel, Color color) =>
            System.Math.Abs(pixel.R - color.R) < 40 && System.Math.Abs(pixel.G - color.G) < 40 && System.Math.Abs(pixel.B - color.B) < 40;

        // The smallest rectangle that holds every pixel of the colour
        private static Rectangle Bounds(Bitmap bitmap, Color color)
        {
            // If no pixel matches, right stays -1 and the result is Rectangle.Empty.
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    if (IsColor(bitmap.GetPixel(x, y), color))
                    {
                        left = System.Math.Min(left, x); right = System.Math.Max(right, x);
                        top = System.Math.Min(top, y); bottom = System.Math.Max(bottom, y);
                    }
            // FromLTRB makes Right equal the last matching column itself, for example 60 for a
            // line ending at x 60.
            return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right, bottom);
        }

        private static void AssertBounds(Rectangle actual, int left, int top, int right, int bottom)
        {
            Assert.InRange(actual.Left, left - 3, left + 3);
            Assert.InRange(actual.Top, top - 3, top + 3);
            Assert.InRange(actual.Right, right - 3, right + 3);
            Assert.InRange(actual.Bottom, bottom - 3, bottom + 3);
        }

        /// <summary>
        /// Points are flat x, y pairs; the four-point ellipse expects the box spanning their
        /// extremes, x 10 to 70 and y 30 to 50.
        /// </summary>
        [Theory]
        [InlineData(DicomGraphType.POINT, new float[] { 50, 50 }, 45, 45, 55, 55)]
        [InlineData(DicomGraphType.POLYLINE, new float[] { 10, 10, 60, 10, 60, 60 }, 10, 10, 60, 60)]
        [InlineData(DicomGraphType.CIRCLE, new float[] { 10, 10, 30, 30 }, 10, 14, 30, 34)]
        [InlineData(DicomGraphType.ELLIPSE, new float[] { 10, 10, 50, 30 }, 10, 10, 50, 30)]
        [InlineData(DicomGraphType.ELLIPSE, new float[] { 10, 40, 70, 40, 40, 30, 40, 50 }, 10, 30, 70, 50)]
        public void GraphObjectIsDrawnWhereItsPointsLie(DicomGraphType type, float[] points, int left, int top, int right, int bottom)
        {
            using (var bitmap = Render(new DicomGraphObject { Type = type, Points = points }))
                AssertBounds(Bounds(bitmap, DicomGraphElement.LineColor), left, top, right, bottom);
        }

        [Fact]
        public void TextIsWrittenInItsBoxWithAVisibleAnchorLine()
        {
            // The box runs from 30, 20 to 90, 40 and the anchor sits at 5, 90, below and left of
            // it.
            var text = new DicomGraphText { Text = "HH", BB = new float[] { 30, 20, 90, 40 }, AlignBB = "LEFT", AP = new float[] { 5, 90 }, VisibleAP = true };
            using (var bitmap = Render(text))
            {
                var letters = Bounds(bitmap, Color.Yellow);
                // Left alignment keeps the letters near the box's left edge at x 30.
                Assert.InRange(letters.Left, 30, 50);
                // The anchor lies below the box, so the text stands above the box's middle line (y 30)
                Assert.InRange(letters.Bottom, 15, 31);
                // The anchor line should reach down near the anchor point at 5, 90.
                var anchor = Bounds(bitmap, DicomGraphElement.AnchorLineColor);
                Assert.InRange(anchor.Left, 3, 8);
                Assert.InRange(anchor.Bottom, 85, 92);
            }
            // The same object is drawn again, so only the visibility flag differs between the two
            // renders.
            text.VisibleAP = false;
            using (var bitmap = Render(text))
                Assert.Equal(Rectangle.Empty, Bounds(bitmap, DicomGraphElement.AnchorLineColor));
        }
    }
}
