using System.Windows.Forms;

namespace QuavaVex
{
    /// <summary>
    /// Scrollable panel that the library's layouts derive from.
    /// </summary>
    public class UIPanel : Panel
    {
        public UIPanel()
        {
            AutoScroll = true;
        }
    }
}
