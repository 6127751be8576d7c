/*
 * Displays a bitmap in a layered popup window through Win32 calls, either modelessly or as a modal
 * dialog that runs its own message loop. The constructor copies the bitmap into a GDI bitmap and
 * selects it into a memory DC. Show creates the native window, records it in a static
 * handle-to-instance map and calls Update, which sends the DC's pixels, the position and the blend
 * byte to the window. Setters that change position or opacity store the value and call Update,
 * which does nothing until the window is visible. Close raises Closing and, unless it is
 * cancelled, disposes the window, which destroys it, unregisters the class if this instance
 * registered it, and frees the DC and bitmap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;

namespace QuavaVex
{
    [SuppressUnmanagedCodeSecurity]
    public class LayeredWindow : IDisposable
    {
        #region Win32 API

        /// <summary>
        /// A class, not a struct, so each argument of this type is passed to UpdateLayeredWindow by
        /// reference. It holds two sequential ints and serves both as a position and as a size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class NativeSize
        {
            public int Width;
            public int Height;

            /// <summary>
            /// Passed as the source origin, so the window is drawn from the memory DC's top-left
            /// corner.
            /// </summary>
            public static readonly NativeSize ZeroSize = new NativeSize();

            public NativeSize()
            {
                this.Width = 0;
                this.Height = 0;
            }

            public NativeSize(int width, int height)
            {
                this.Width = width;
                this.Height = height;
            }
        }

        /// <summary>
        /// Four bytes passed by reference to UpdateLayeredWindow. SourceConstantAlpha is the byte
        /// that Opacity and Alpha both write.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BlendFunction
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }

        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateWindowEx(
            int exStyle, string ClassName, string WindowName, int Style,
            int X, int Y, int W, int H,
            IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr pParam
        );

        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool UpdateLayeredWindow(
            IntPtr hWnd, IntPtr hdcDst, NativeSize pptDst, NativeSize psize, IntPtr hdcSrc, NativeSize pptSrc,
            int crKey, ref BlendFunction pblend, int dwFlags
        );

        [DllImport("User32.dll")]
        private static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

        [DllImport("User32.dll")]
        private static extern IntPtr GetActiveWindow();

        [DllImport("User32.dll", SetLastError = true)]
        private static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern IntPtr DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Filled in by RegisterNewClass and passed by reference to RegisterClass. Only the
        /// procedure, instance, cursor and name fields are set; the rest keep their defaults.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WindowClass
        {
            public int StructSize;
            public WndProcDelegate WindowProc;
            public int Style;
            public int ClassExtraBytes;
            public IntPtr InstanceHandle;
            public IntPtr IconHandle;
            public IntPtr CursorHandle;
            public IntPtr BackgroundBrush;
            public string MenuName;
            public string ClassName;
        }

        private delegate IntPtr WndProcDelegate(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private struct NativeMessage
        {
            public IntPtr Hwnd;
            public int Message;
            public IntPtr WParam;
            public IntPtr LParam;
            public int Time;
            public int PointX;
            public int PointY;
        }

        [DllImport("User32.dll")]
        private static extern bool TranslateMessage(ref NativeMessage pMSG);

        [DllImport("User32.dll")]
        private static extern IntPtr DispatchMessage(ref NativeMessage pMSG);

        [DllImport("User32.dll", SetLastError = true)]
        private static extern int GetMessage(ref NativeMessage pMSG, IntPtr hWnd, int uMsgFilterMin, int uMsgFilterMax);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern short RegisterClass(WindowClass wndclass);

        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool UnregisterClass(string ClassName, IntPtr hInstance);

        [DllImport("User32.dll", SetLastError = true)]
        private static extern IntPtr LoadCursor(IntPtr hInstance, int nCursorId);

        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObj);

        #endregion

        #region member fields

        /// <summary>
        /// Static, because every window of the shared class calls the same procedure. The field
        /// keeps the delegate reachable while native code may call it, and Dispose clears it only
        /// after the class is unregistered.
        /// </summary>
        private static WndProcDelegate _wndProc;
        /// <summary>
        /// Maps native handles to instances so that RouteWndProc can find the instance for each
        /// message. Every read and write locks the dictionary itself.
        /// </summary>
        private static readonly Dictionary<IntPtr, LayeredWindow> _windows = new Dictionary<IntPtr, LayeredWindow>();
        /// <summary>
        /// Guards the Show and Dispose sections and the disposed flag.
        /// </summary>
        private readonly object _sync;
        /// <summary>
        /// Fixed at construction from the bitmap's dimensions, and this is the size Update passes
        /// to UpdateLayeredWindow.
        /// </summary>
        private readonly NativeSize _size;
        private static IntPtr _hInstance;
        private IntPtr _hWnd;
        private IntPtr _hBitmap;
        /// <summary>
        /// The object the memory DC held before the bitmap was selected into it. Dispose restores
        /// it.
        /// </summary>
        private IntPtr _hOldBitmap;
        private IntPtr _hdcMemory;
        /// <summary>
        /// The window that was active when ShowDialog ran. It is disabled while the dialog is up,
        /// then re-enabled on WM_DESTROY and reactivated after the loop ends.
        /// </summary>
        private IntPtr _activeWnd;
        /// <summary>
        /// Set in the constructor and cleared on WM_DESTROY. It is the only flag that ends the
        /// modal loop without a quit message.
        /// </summary>
        private bool _bRunMessageLoop;
        /// <summary>
        /// Nonzero only in the instance whose RegisterClass call succeeded. Dispose unregisters the
        /// class only in that instance.
        /// </summary>
        private short _atom;
        private BlendFunction _blend;

        #endregion

        /// <summary>
        /// Resolved lazily from the entry assembly's manifest module. With no entry assembly the
        /// result stays IntPtr.Zero, and the lookup is tried again on the next access.
        /// </summary>
        private static IntPtr HInstance
        {
            get
            {
                if (_hInstance == IntPtr.Zero)
                {
                    Assembly assembly = Assembly.GetEntryAssembly();
                    if (assembly != null)
                    {
                        _hInstance = Marshal.GetHINSTANCE(assembly.ManifestModule);
                    }
                }

                return _hInstance;
            }
        }

        /// <summary>
        /// Packs Left and Top into a NativeSize, because Update passes the window position in the
        /// same two-int layout.
        /// </summary>
        private NativeSize NativeLocation
        {
            get { return new NativeSize(m_left, m_top); }
        }

        private void RegisterNewClass()
        {
            WindowClass wc;

            // Only the first instance creates the delegate; later instances reuse it because the
            // class registered with it is shared by name. It hands each message to the instance
            // whose window it is.
            if (_wndProc == null)
                _wndProc = new WndProcDelegate(RouteWndProc);

            // Register a window class. Exception generated if failed.
            {
                // Fill fields of WNDCLASS

                wc = new WindowClass();
                wc.InstanceHandle = HInstance;
                wc.WindowProc = _wndProc;
                wc.CursorHandle = LoadCursor(IntPtr.Zero, 32512);//IDC_ARROW = 32512
                wc.ClassName = "Thunder Runtime Additional Window Class";

                // A later instance gets 0 with error 1410 and continues with _atom left at 0, so
                // it never unregisters the class itself.
                _atom = RegisterClass(wc);
                // 1410: class already exists
                if (_atom == 0 && Marshal.GetLastWin32Error() != 1410)
                    throw new Win32Exception();
            }
        }


        /// <summary>
        /// Builds the extended style from four flags, creates the window and registers it in
        /// _windows. Show calls it under _sync.
        /// </summary>
        private void CreateSystemWindow()
        {
            // WS_EX_LAYERED
            int extStyle = 524288;
            // WS_POPUP | WS_SYSMENU
            int style = -2146959360;

            // TopMost, a false Activation, MouseThrough and ShowInTaskBar each OR one more bit
            // into the extended style. Changing those properties after the window exists has no
            // effect until a new window is created.
            if (this.TopMost)
                extStyle |= 8;
            if (!this.Activation)
            {
                extStyle |= 0x08000000;
            }
            if (this.MouseThrough)
            {
                extStyle |= 32;
            }
            if (this.ShowInTaskBar)
            {
                extStyle |= 0x00040000;
            }

            // The window is created at the origin with zero size. Its real position and size are
            // applied only when Update calls UpdateLayeredWindow.
            _hWnd = CreateWindowEx(
                /* exStyle  */ extStyle,
                /* ClassName*/ "Thunder Runtime Additional Window Class",
                /* WindowName*/null,
                /* Style	  */ style,
                /* X		  */ 0,
                /* Y		  */ 0,
                /* W		  */ 0,
                /* H		  */ 0,
                /* HparentWnd*/IntPtr.Zero,
                /* HMenu	  */ IntPtr.Zero,
                /* Hinst	  */ HInstance,
                /* Param	  */ IntPtr.Zero);

            if (_hWnd == IntPtr.Zero)
                throw new Win32Exception();

            // Done after creation, so RouteWndProc sends this instance only the messages that
            // arrive once CreateWindowEx has returned.
            lock (_windows)
                _windows[_hWnd] = this;
        }

        /// <summary>
        /// Passing IntPtr.Zero to GetMessage pulls messages for every window of the thread, so
        /// other windows keep working while the dialog runs. The flag is checked before each
        /// GetMessage, so the loop ends right after the WM_DESTROY message is dispatched.
        /// </summary>
        private int MessageLoop()
        {
            NativeMessage msg = new NativeMessage();
            int ret;

            // The loop exits when WM_DESTROY clears _bRunMessageLoop or when GetMessage
            // returns 0 for WM_QUIT. GetMessage returns -1 on error, and that error code becomes
            // the method's result.
            while (_bRunMessageLoop && (ret = GetMessage(ref msg, IntPtr.Zero, 0, 0)) != 0)
            {
                if (ret == -1)
                    return Marshal.GetLastWin32Error();

                TranslateMessage(ref msg);
                DispatchMessage(ref msg);
            }

            return 0;
        }

        //
        // member properties
        //

        public IntPtr Handle
        {
            get { return _hWnd; }
        }

        private bool m_visible;
        public bool Visible
        {
            get => m_visible;
            private set => m_visible = value;
        }

        private int m_left;
        public int Left
        {
            get
            {
                return m_left;
            }
            set
            {
                // Assigning the same value does nothing. A new value is stored and passed to
                // Update, which only redraws while the window is visible.
                if (m_left == value)
                    return;

                m_left = value;
                Update();
            }
        }

        private int m_top;
        public int Top
        {
            get
            {
                return m_top;
            }
            set
            {
                if (m_top == value)
                    return;

                m_top = value;
                Update();
            }
        }

        public Point Location
        {
            get
            {
                return new Point(m_left, m_top);
            }
            set
            {
                if (m_left == value.X && m_top == value.Y)
                    return;

                m_left = value.X;
                m_top = value.Y;
                Update();
            }
        }

        /// <summary>
        /// Only stores the value. The drawn size comes from _size, which is fixed in the
        /// constructor.
        /// </summary>
        private int m_width;
        public int Width
        {
            get => m_width;
            set => m_width = value;
        }

        private int m_height;
        public int Height
        {
            get => m_height;
            set => m_height = value;
        }

        private float m_opacity = 1.0f;
        public float Opacity
        {
            get
            {
                return m_opacity;
            }
            set
            {
                // The equality check runs before clamping, so setting 2.0 while already at 1.0
                // still clamps to 1.0 and calls Update.
                if (m_opacity.Equals(value))
                    return;

                if (value < 0.0f)
                    m_opacity = 0.0f;
                else if (value > 1.0f)
                    m_opacity = 1.0f;
                else
                    m_opacity = value;

                // The cast truncates. For example, 0.5 becomes 127.5, which is stored as 127, and
                // 1.0 becomes 255.
                _blend.SourceConstantAlpha = (byte)(m_opacity * 255.0f);
                Update();
            }
        }

        /// <summary>
        /// Alpha and Opacity share the same blend byte; setting Alpha moves Opacity to Alpha / 255.
        /// </summary>
        public byte Alpha
        {
            get
            {
                return _blend.SourceConstantAlpha;
            }
            set
            {
                if (_blend.SourceConstantAlpha == value)
                    return;

                _blend.SourceConstantAlpha = value;
                // Opacity follows Alpha. For example, 128 gives 128 / 255, or about 0.502.
                m_opacity = value / 255.0f;
                Update();
            }
        }

        private string m_name;
        public string Name
        {
            get => m_name;
            set => m_name = value;
        }

        private bool m_isModal;
        public bool IsModal
        {
            get => m_isModal;
            private set => m_isModal = value;
        }


        private bool m_topMost;
        public bool TopMost
        {
            get => m_topMost;
            set => m_topMost = value;
        }


        private bool m_activation;
        public bool Activation
        {
            get => m_activation;
            set => m_activation = value;
        }

        private bool m_showInTaskBar;
        public bool ShowInTaskBar
        {
            get => m_showInTaskBar;
            set => m_showInTaskBar = value;
        }

        private bool m_mouseThrough;
        public bool MouseThrough
        {
            get => m_mouseThrough;
            set => m_mouseThrough = value;
        }


        private bool m_disposedValue = false;
        /// <summary>
        /// Reads the flag under _sync, the same lock that Dispose holds while it sets the flag.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                lock (_sync)
                {
                    return m_disposedValue;
                }
            }
        }


        private object m_tag;
        public object Tag
        {
            get => m_tag;
            set => m_tag = value;
        }

        /// <summary>
        /// Registers the class, creates the memory DC and copies the bitmap into a GDI bitmap. When
        /// keepBmp is false the caller's bitmap is disposed, even if a step fails, and the GDI copy
        /// is all that remains.
        /// </summary>
        public LayeredWindow(Bitmap bmp, bool keepBmp = false)
        {
            _sync = new object();
            _bRunMessageLoop = true;
            _blend = new BlendFunction
            {
                BlendOp = 0,
                BlendFlags = 0,
                SourceConstantAlpha = 255,
                AlphaFormat = 1
            };

            try
            {
                RegisterNewClass();

                _hdcMemory = CreateCompatibleDC(IntPtr.Zero);
                // GetHbitmap creates a separate GDI bitmap, and this object owns it and deletes it
                // in Dispose.
                _hBitmap = bmp.GetHbitmap(Color.Empty);
                // The bitmap must be selected into the memory DC because UpdateLayeredWindow reads
                // its pixels from _hdcMemory. The return value is the DC's previously selected
                // object.
                _hOldBitmap = SelectObject(_hdcMemory, _hBitmap);

                this.Width = bmp.Width;
                this.Height = bmp.Height;
                // Later changes to Width or Height do not reach this size.
                _size = new NativeSize(Width, Height);
            }
            finally
            {
                if (!keepBmp)
                    bmp.Dispose();
            }
        }

        private static IntPtr RouteWndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            LayeredWindow window;
            lock (_windows)
                _windows.TryGetValue(hWnd, out window);

            // Messages sent while CreateWindowEx runs come before the window is known.
            return window != null ? window.WndProc(hWnd, msg, wParam, lParam) : DefWindowProc(hWnd, msg, wParam, lParam);
        }

        //
        // WndProc is a callback, called by Win32API
        //
        protected virtual IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            if (msg == 2)
            {   // WM_DESTROY
                // Runs before Dispose removes the handle from _windows, so ShowDialog gets its
                // previous window back. The cleared flag lets MessageLoop return.
                EnableWindow(_activeWnd, true);
                _bRunMessageLoop = false;
            }
            else if (msg == 16)
            {   // WM_CLOSE
                // Close raises Closing first, and a cancelled close returns without disposing.
                // WM_CLOSE is not passed on, so a cancelled close leaves the window open.
                Close();
                return IntPtr.Zero;
            }

            return DefWndProc(hWnd, msg, wParam, lParam);
        }

        protected virtual IntPtr DefWndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return DefWindowProc(hWnd, msg, wParam, lParam);
        }

        /// <summary>
        /// Shows the window at most once. While Visible is true a repeat call returns at once, and
        /// after Close the IsDisposed check throws.
        /// </summary>
        private void Show(bool modal)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(Name ?? string.Empty);

            lock (_sync)
            {
                if (Visible)
                    return;

                // Modal mode forces Activation on before the window is created, so the extended
                // style built for the dialog never gets the no-activate bit.
                if (modal)
                {
                    IsModal = true;
                    Activation = true;
                    _activeWnd = GetActiveWindow();
                    EnableWindow(_activeWnd, false);
                }

                CreateSystemWindow();
                ShowWindow(_hWnd, Activation ? 5 : 8);
                Visible = true;
            }

            OnShowing(EventArgs.Empty);

            // A Showing handler may have closed the window, so the method stops before Update or
            // the modal loop can use a destroyed handle.
            if (IsDisposed)
                return;

            this.Update();

            if (modal)
            {
                // ShowDialog blocks here until WM_DESTROY or a quit message. A GetMessage error is
                // rethrown only after the previous window has been reactivated.
                var ret = MessageLoop();
                SetActiveWindow(_activeWnd);
                if (ret != 0)
                {
                    throw new Win32Exception(ret);
                }
            }
        }
        public void Show()
        {
            Show(false);
        }

        public void ShowDialog()
        {
            Show(true);
        }

        protected virtual void OnShowing(EventArgs e)
        {
            Showing?.Invoke(this, e);
        }

        protected virtual void OnClosing(CancelEventArgs e)
        {
            Closing?.Invoke(this, e);
        }

        /// <summary>
        /// Sends the position, the fixed size, the memory DC's pixels and the blend byte in one
        /// call. Before Show, or after Close clears Visible, it returns at once, so setters can run
        /// at any time.
        /// </summary>
        protected virtual void Update()
        {
            if (!Visible)
                return;

            // 1400: invalid window handle
            if (!UpdateLayeredWindow(_hWnd, IntPtr.Zero, NativeLocation, _size, _hdcMemory, NativeSize.ZeroSize,
                0, ref _blend, 0x00000002))
                if (Marshal.GetLastWin32Error() != 1400)
                    throw new Win32Exception();
        }



        /// <summary>
        /// Any Closing handler can set Cancel, and then nothing changes and the window stays up.
        /// </summary>
        public void Close()
        {
            CancelEventArgs ce = new CancelEventArgs();
            OnClosing(ce);
            if (ce.Cancel)
                return;

            // Cleared before Dispose so that an Update triggered during teardown returns early.
            Visible = false;
            Dispose();
        }

        public event EventHandler Showing;
        public event CancelEventHandler Closing;

        #region IDispose Pattern
        /// <summary>
        /// Release unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios. 
        /// If disposing equals true, the method has been called directly 
        /// or indirectly by a user's code. Managed and unmanaged resources 
        /// can be disposed. 
        /// If disposing equals false, only unmanaged resources are released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The lock is re-entrant, so a Dispose reached from the WM_CLOSE handler on the
            // window's own thread can still receive the WM_DESTROY that DestroyWindow sends in the
            // middle of this block.
            lock (_sync)
            {
                if (m_disposedValue)
                {
                    return;
                }

                if (disposing)
                {
                    // Only when called from Dispose(); the native handles below are released on
                    // both paths.
                    this.Tag = null;
                }

                // The window is destroyed before its class is unregistered, which fails while a
                // window of the class lives.
                DestroyWindow(_hWnd);
                // Removed after DestroyWindow, so the WM_DESTROY sent during destruction still
                // reaches this instance's WndProc and ends the modal loop.
                lock (_windows)
                    _windows.Remove(_hWnd);
                _hWnd = IntPtr.Zero;

                // Only the instance that registered the class tries to unregister it. If another
                // window of the class still exists, the call fails, and _wndProc stays set for the
                // instances still using it.
                if (_atom != 0)
                {
                    if (UnregisterClass("Thunder Runtime Additional Window Class", HInstance))
                        _wndProc = null;

                    _atom = 0;
                }

                // The DC's first object is selected back, so the bitmap is deleted unselected.
                SelectObject(_hdcMemory, _hOldBitmap);
                DeleteDC(_hdcMemory);
                DeleteObject(_hBitmap);
                _hOldBitmap = IntPtr.Zero;
                _hdcMemory = IntPtr.Zero;
                _hBitmap = IntPtr.Zero;

                m_disposedValue = true;
            }
        }

        #endregion
    }
}
