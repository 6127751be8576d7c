/*
 * Exercises LayeredWindow showing, moving, opacity, closing and modal use, building each window
 * from NewWindow's 20 by 10 half-transparent bitmap. Modal tests go through ShowDialog. It posts
 * the WM_CLOSE messages from the Showing event and runs a watchdog task that posts WM_QUIT with no
 * window if the modal loop has not returned within five seconds.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace QuavaVex.Tests
{
    public class LayeredWindowTests
    {
        private const int WM_CLOSE = 16;
        private const int WM_QUIT = 18;

        [DllImport("User32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private static LayeredWindow NewWindow()
        {
            var bitmap = new Bitmap(20, 10);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.FromArgb(128, Color.Green));
            }

            return new LayeredWindow(bitmap);
        }

        /// <summary>
        /// ShowDialog, with the user's WM_CLOSEs posted once it shows; a WM_QUIT is posted as a
        /// guard only when the modal loop has not returned after them, so every test ends, and
        /// then fails.
        /// </summary>
        private static void ShowDialog(LayeredWindow window, int closes)
        {
            // The closes are posted in Showing because the handle exists by then. They wait in the
            // queue until the modal loop reads them.
            window.Showing += (s, e) =>
            {
                for (var i = 0; i < closes; i++)
                    PostMessage(window.Handle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            };
            using (var returned = new ManualResetEventSlim())
            {
                // The task yields true only when it timed out and posted WM_QUIT. Setting the
                // event right after ShowDialog makes Wait return true, so the task yields false
                // without waiting out the five seconds.
                var guard = Task.Run(() =>
                    !returned.Wait(5000) && PostMessage(IntPtr.Zero, WM_QUIT, IntPtr.Zero, IntPtr.Zero));
                window.ShowDialog();
                returned.Set();
                Assert.False(guard.Result, "the modal loop did not end by itself");
            }
        }

        [Fact]
        public void ShowMoveAndClose()
        {
            var window = NewWindow();
            int showing = 0, closing = 0;
            window.Showing += (s, e) => showing++;
            window.Closing += (s, e) => closing++;

            window.Show();
            Assert.Equal(1, showing);
            Assert.True(window.Visible);
            Assert.NotEqual(IntPtr.Zero, window.Handle);
            Assert.Equal(new Size(20, 10), new Size(window.Width, window.Height));

            window.Left = 30;
            window.Top = 40;
            window.Opacity = 0.5f;
            Assert.Equal(new Point(30, 40), window.Location);
            // 0.5 × 255 = 127.5, and the expected 127 means the fraction is dropped.
            Assert.Equal(127, window.Alpha);

            var handle = window.Handle;
            window.Close();
            Assert.Equal(1, closing);
            Assert.False(window.Visible);
            Assert.True(window.IsDisposed);
            // Posting to the old handle fails because the window no longer exists.
            Assert.False(PostMessage(handle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero));
            Assert.Throws<ObjectDisposedException>(() => window.Show());
        }

        [Fact]
        public void ACancelledCloseLeavesTheWindowOpen()
        {
            var window = NewWindow();
            var closing = 0;
            window.Closing += (s, e) =>
            {
                closing++;
                Assert.False(window.IsDisposed);
                // Only the first of the two posted closes is cancelled. The second must reach
                // Closing, still undisposed, and then dispose the window.
                e.Cancel = closing == 1;
            };

            ShowDialog(window, 2);

            Assert.Equal(2, closing);
            Assert.True(window.IsDisposed);
        }

        [Fact]
        public void ModalWindowsOneAfterTheOtherEachCloseThemselves()
        {
            // The modal cycle runs twice in a row, and the second window must also close on its
            // own single WM_CLOSE.
            for (var i = 0; i < 2; i++)
            {
                var window = NewWindow();
                var closing = 0;
                window.Closing += (s, e) => closing++;

                ShowDialog(window, 1);

                Assert.Equal(1, closing);
                Assert.True(window.IsDisposed);
            }
        }

        [Fact]
        public void TwoWindowsAtOnceEachGetTheirOwnMessages()
        {
            using (var first = NewWindow())
            {
                first.Show();
                var second = NewWindow();

                // The WM_CLOSE is posted to the modal window's handle only, so the shown first
                // window must stay open.
                ShowDialog(second, 1);

                Assert.True(second.IsDisposed);
                Assert.False(first.IsDisposed);
            }
        }

        [Fact]
        public void OpacityAndAlphaAgree()
        {
            using (var window = NewWindow())
            {
                Assert.Equal(1.0f, window.Opacity);
                window.Opacity = 0;
                Assert.Equal(0, window.Alpha);
                window.Alpha = 51;
                // 51 / 255 = 0.2.
                Assert.Equal(0.2f, window.Opacity);
            }
        }
    }
}
