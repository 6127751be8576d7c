/*
 * Counts nested freeze requests so only the outermost pair sends messages: the first freeze sends
 * message 11 with wParam 0, and the last matching unfreeze sends it with wParam 1, then
 * invalidates the control and its children. One counter is shared by every control passed to the
 * same instance, so freeze and unfreeze calls should be balanced.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace QuavaVex
{
    public class AvoidControlFlicker
    {
        private int mFrozenState;

        #region  Constructors

        public AvoidControlFlicker()
        {
            mFrozenState = 0;
        }

        #endregion

        #region 外部函数

        [DllImport("User32.dll", EntryPoint = "SendMessageA",
            CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd,
                                                // handle to destination window 
                                                int Msg, // message 
                                                int wParam, // first message parameter 
                                                int lParam // second message parameter 
            );

        #endregion

        public void FreezePainting(Control control, bool isToFreeze)
        {
            if (control == null) return;

            #region 解冻

            if (!isToFreeze)
            {
                // An unfreeze with no freeze pending is ignored, so the counter never drops below
                // zero.
                if (mFrozenState == 0) return;

                // For example, two freezes give 2; the first unfreeze leaves 1 and does nothing,
                // and the second reaches 0 and repaints.
                switch (--mFrozenState)
                {
                    case 0:
                        SendMessage(control.Handle, 11, 1, 0);
                        control.Invalidate(true);
                        break;

                    default:
                        break;
                }
            }

            #endregion

            #region 冻结

            else
            {
                // A hidden control or one without a handle is not counted.
                if (!control.IsHandleCreated || !control.Visible) return;

                if (mFrozenState++ == 0)
                {
                    SendMessage(control.Handle, 11, 0, 0);
                }
            }

            #endregion 
        }
    }
}
