using QuavaVex.Properties;
using Xunit;

namespace QuavaVex.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void ImagesAndStringsLoadThroughTheDesigner()
        {
            foreach (var image in new[] { Resources.GetBitmap1(), Resources.GetBitmap2(), Resources.GetBitmap3(), Resources.GetBitmap4(), Resources.menu, Resources.GetBitmap5(), Resources.GetBitmap6(), Resources.GetBitmap7() })
            {
                Assert.NotNull(image);
                Assert.True(image.Width > 0);
            }

            Assert.Equal("QuavaVex", Resources.Name);
            Assert.Equal(typeof(LayeredWindow).Assembly.GetName().Version.ToString(), Resources.GetString1());
        }
    }
}
