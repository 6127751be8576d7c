/*
 * A panel kept out of the toolbox that calls ScrollBarInfo.ShowScrollBar with its handle, 0 and
 * false after the base class handles each window message.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace QuavaVex
{
    [ToolboxItem(false)]
    public sealed class UIRowsLayout : UIPanel
    {
        /// <summary>
        /// 消息函数
        /// </summary>
        /// <param name="m">消息</param>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            ScrollBarInfo.ShowScrollBar(Handle, 0, false);
        }
    }
}
