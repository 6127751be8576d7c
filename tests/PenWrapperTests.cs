/*
 * Checks that PenWrapper's Pen is twice the given width, with a compound band whose place follows
 * Mode. Also checks that InflateBounds grows a rectangle by as far as the band reaches past the
 * path.
 */
using System.Drawing;
using PenCore;
using Xunit;

namespace QuavaVex.Tests
{
    public class PenWrapperTests
    {
        [Fact]
        public void EachModeSetsItsBandAndOnlyAChangedModeReappliesIt()
        {
            using (var pen = new PenWrapper(new Pen(Color.Red, 3)))
            {
                // Width 3 becomes 6. The straight band 0.25 to 0.75 covers the middle half, 1.5
                // each side of the path.
                Assert.Equal(6, pen.Pen.Width);
                Assert.Equal(3, pen.HalfWidth);
                Assert.Equal(PenMode.直笔触, pen.Mode);
                Assert.Equal(new[] { 0.25f, 0.75f }, pen.Pen.CompoundArray);

                pen.Mode = PenMode.左斜笔触;
                Assert.Equal(new[] { 0.5f, 1.0f }, pen.Pen.CompoundArray);

                pen.Mode = PenMode.右斜笔触;
                Assert.Equal(new[] { 0.0f, 0.5f }, pen.Pen.CompoundArray);

                // Setting the same mode again leaves a hand-set CompoundArray alone, so the band
                // is applied only when the mode changes.
                pen.Pen.CompoundArray = new[] { 0.0f, 1.0f };
                pen.Mode = PenMode.右斜笔触;
                Assert.Equal(new[] { 0.0f, 1.0f }, pen.Pen.CompoundArray);
            }
        }

        [Theory]
        [InlineData((int)PenMode.直笔触, 255, 5, 3)]
        [InlineData((int)PenMode.右斜笔触, 255, 5, 5)]
        [InlineData((int)PenMode.左斜笔触, 255, 5, 0)]
        [InlineData((int)PenMode.直笔触, 0, 5, 0)]
        [InlineData((int)PenMode.右斜笔触, 255, 0, 0)]
        public void InflateBoundsGrowsByTheBandPastThePath(int mode, int alpha, int width, int inflation)
        {
            using (var pen = new PenWrapper(new Pen(Color.FromArgb(alpha, Color.Blue), width)) { Mode = (PenMode)mode })
            {
                var bounds = new Rectangle(10, 10, 20, 20);
                bounds.Inflate(inflation, inflation);
                Assert.Equal(bounds, pen.InflateBounds(new Rectangle(10, 10, 20, 20)));
            }
        }
    }
}
