/*
 * Loads each listed image and the two strings through the generated Resources class. It checks
 * that each image has non-zero width, that Name is "QuavaVex" and that Version matches
 * LayeredWindow's assembly version.
 */
using QuavaVex.Properties;
using Xunit;

namespace QuavaVex.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void ImagesAndStringsLoadThroughTheDesigner()
        {
            foreach (var image in new[] { Resources.btnMax, Resources.btnMin, Resources.btnPopup, Resources.btnQuote, Resources.menu, Resources.sbtnClose, Resources.vnBtnClose, Resources.vnBtnMax })
            {
                Assert.NotNull(image);
                Assert.True(image.Width > 0);
            }

            Assert.Equal("QuavaVex", Resources.Name);
            Assert.Equal(typeof(LayeredWindow).Assembly.GetName().Version.ToString(), Resources.Version);
        }
    }
}
