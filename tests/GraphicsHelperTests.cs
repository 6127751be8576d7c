/*
 * Paints GraphicsHelper output into new 32-bit ARGB bitmaps, which start fully transparent, and
 * checks chosen pixels. The cases are a rounded fill and its radius limit, the order of pen and
 * fill, a blurred offset shadow, the shadow bounds arithmetic and text measurement.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Drawing.Helpers;
using PenCore;
using Xunit;

namespace QuavaVex.Tests
{
    public class GraphicsHelperTests
    {
        private static Bitmap Paint(int size, System.Action<Graphics> paint)
        {
            var bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                paint(g);
            }

            return bitmap;
        }

        [Fact]
        public void FillRoundedRectFillsInsideLeavesTheCornerAndClampsTheRadius()
        {
            var rect = new Rectangle(10, 10, 40, 20);
            using (var rounded = Paint(60, g => GraphicsHelper.FillRoundedRect(g, rect, Brushes.Red, null, 10)))
            using (var clamped = Paint(60, g => GraphicsHelper.FillRoundedRect(g, rect, Brushes.Red, null, 100)))
            {
                Assert.Equal(Color.Red.ToArgb(), rounded.GetPixel(30, 20).ToArgb());
                // Point (11,11) lies in the corner cut away by the rounding, and (5,20) lies left
                // of the rectangle.
                Assert.Equal(0, rounded.GetPixel(11, 11).A);
                Assert.Equal(0, rounded.GetPixel(5, 20).A);
                // Matching every pixel of the radius-10 image shows that 100 is cut down to the
                // same shape that 10 gives for this 20-pixel-tall rectangle.
                for (var x = 0; x < 60; x++)
                    for (var y = 0; y < 60; y++)
                        Assert.Equal(rounded.GetPixel(x, y), clamped.GetPixel(x, y));
            }
        }

        [Theory]
        [InlineData(true, "Red")]
        [InlineData(false, "Blue")]
        public void AnEnabledPenGoesUnderTheFill(bool enabled, string innerBorder)
        {
            using (var pen = new PenWrapper(new Pen(Color.Blue, 4)) { Enabled = enabled })
            using (var bitmap = Paint(60, g => GraphicsHelper.FillRoundedRect(g, new Rectangle(10, 10, 40, 40), Brushes.Red, pen)))
            {
                // The 4-wide pen's band straddles the left edge at x 10. Pixel 11 is both filled
                // and stroked, so its colour shows which was painted last. Pixel 9 is only
                // stroked.
                Assert.Equal(Color.FromName(innerBorder).ToArgb(), bitmap.GetPixel(11, 30).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(9, 30).ToArgb());
            }
        }

        [Fact]
        public void DrawRoundedRectShadowPaintsABlurredShadowAtTheOffset()
        {
            using (var bitmap = Paint(150, g => GraphicsHelper.DrawRoundedRectShadow(g, new Rectangle(30, 30, 40, 40), Brushes.Red, null, 4, Color.Black, 5, 10, 10)))
            {
                // With the shadow moved 10 right and down, x 75 lies in the shadow past the red
                // square's edge at 70. x 84 lies in the blurred fringe past the shadow's edge at
                // 80, and x 25 is left of both.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(50, 50).ToArgb());
                var near = bitmap.GetPixel(75, 50);
                var far = bitmap.GetPixel(84, 50);
                Assert.Equal(0, near.R);
                Assert.True(near.A > far.A && far.A > 0, $"alpha {near.A} then {far.A}");
                Assert.Equal(0, bitmap.GetPixel(25, 50).A);
            }
        }

        [Fact]
        public void GetShadowBoundsCoversThePensInflationAndTheOffsetShadow()
        {
            using (var pen = new PenWrapper(new Pen(Color.Blue, 4)))
            {
                // The pen inflates (10,10,20,20) by 2; the shadow adds 6 a side and moves 20 right.
                Assert.Equal(new Rectangle(8, 2, 50, 36), GraphicsHelper.GetShadowBounds(new Rectangle(10, 10, 20, 20), pen, 3, 20, 0));
            }
        }

        [Fact]
        public void MeasureTextMeasuresOnOneLineOrWrapped()
        {
            using (var font = new Font(FontFamily.GenericSansSerif, 12))
            {
                const string text = "The quick brown fox jumps over the lazy dog";
                var line = GraphicsHelper.MeasureText(text, font);
                var wrapped = GraphicsHelper.MeasureText(text, font, 60);

                // The empty string's width is the baseline. A 60-pixel limit must wrap this text
                // into more lines, which makes it taller.
                Assert.True(line.Width > GraphicsHelper.MeasureText("", font).Width);
                Assert.True(wrapped.Width <= 60 && wrapped.Height > line.Height, $"{line} then {wrapped}");
            }
        }
    }
}
