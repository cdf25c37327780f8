/*
 * Platform calls into user32, shell32 and shcore, wrapped for WPF code: reading and writing window
 * long values with a choice between 32-bit and 64-bit entry points, moving windows, finding
 * monitors and their work areas, opening files or URLs through the shell, and reading a monitor's
 * DPI. Monitor rectangles are in physical pixels; DpiHelper also returns the scale needed to
 * convert them.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ControlLibrary
{
    /// <summary>
    /// Win32 API の呼び出し
    /// </summary>
    public static class Win32API
    {
        public const int GWL_STYLE = -16;
        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOZORDER = 0x0004;
        public static readonly IntPtr DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = new IntPtr(-4);

        private const uint MONITOR_DEFAULTTONEAREST = 2;
        private const uint MONITOR_DEFAULTTOPRIMARY = 1;
        private const int SW_SHOWNORMAL = 1;

        /// <summary>
        /// These structs copy the native layouts field by field, so field order and types must stay
        /// as they are.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RECT
        {
            public int left, top, right, bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct POINT
        {
            public int x, y;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct MONITORINFO
        {
            /// <summary>
            /// Must hold the struct's size before GetMonitorInfo is called; WorkArea sets it.
            /// </summary>
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
        }

        /// <summary>
        /// The native import is private and renamed so that the public wrapper can keep the API
        /// name.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetProcessDpiAwarenessContext")]
        private static extern bool _SetProcessDpiAwarenessContext(IntPtr value);
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
        private static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int index);
        [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
        private static extern int GetWindowLong32(IntPtr hWnd, int index);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int index, IntPtr value);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
        private static extern int SetWindowLong32(IntPtr hWnd, int index, int value);
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool _SetWindowPos(IntPtr hWnd, IntPtr insertAfter, int x, int y, int cx, int cy, uint flags);
        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(POINT pt, uint flags);
        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromRect(ref RECT rc, uint flags);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO info);
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string verb, string file, string parameters, string directory, int showCmd);

        public static bool SetProcessDpiAwarenessContext(IntPtr value)
        {
            return _SetProcessDpiAwarenessContext(value);
        }

        public static long GetWindowLongPtr(IntPtr hWnd, int index)
        {
            // A 64-bit process (pointer size 8) calls the Ptr entry point; a 32-bit process uses
            // GetWindowLongW, and its int result is widened to long.
            return 8 == IntPtr.Size ? (long)GetWindowLongPtr64(hWnd, index) : GetWindowLong32(hWnd, index);
        }

        public static IntPtr SetWindowLongPtr(IntPtr hWnd, int index, IntPtr value)
        {
            // In a 32-bit process the value goes through as an int and the int result is wrapped
            // back into an IntPtr.
            return 8 == IntPtr.Size ? SetWindowLongPtr64(hWnd, index, value) : new IntPtr(SetWindowLong32(hWnd, index, value.ToInt32()));
        }

        public static bool SetWindowPos(IntPtr hWnd, IntPtr insertAfter, int x, int y, int cx, int cy, uint flags)
        {
            return _SetWindowPos(hWnd, insertAfter, x, y, cx, cy, flags);
        }

        /// <summary>
        /// モニターの作業領域 (ピクセル)
        /// </summary>
        internal static Rect WorkArea(IntPtr monitor)
        {
            var info = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
            GetMonitorInfo(monitor, ref info);
            RECT w = info.rcWork;
            // RECT stores edges, so a work area of (0, 0, 1920, 1040) becomes a Rect at 0,0 that
            // is 1920 wide and 1040 high.
            return new Rect(w.left, w.top, w.right - w.left, w.bottom - w.top);
        }

        internal static IntPtr MonitorFromPoint(Point pos)
        {
            // Fractions are cut off, and a point outside every monitor picks the nearest one.
            return MonitorFromPoint(new POINT { x = (int)pos.X, y = (int)pos.Y }, MONITOR_DEFAULTTONEAREST);
        }

        /// <summary>
        /// プライマリモニターの作業領域 (ピクセル)
        /// </summary>
        public static Rect GetPrimaryScreen()
        {
            // The point (0,0) together with MONITOR_DEFAULTTOPRIMARY returns the primary monitor.
            return WorkArea(MonitorFromPoint(new POINT(), MONITOR_DEFAULTTOPRIMARY));
        }

        /// <summary>
        /// 既定のアプリで開く (URL ならブラウザ)
        /// </summary>
        public static void Execute(Window owner, string verb, string file)
        {
            // A null owner gives no parent window to the shell.
            IntPtr hwnd = null == owner ? IntPtr.Zero : new WindowInteropHelper(owner).Handle;
            ShellExecute(hwnd, verb, file, null, null, SW_SHOWNORMAL);
        }

        /// <summary>
        /// 大きさを変えずに、いちばん近いモニターの作業領域の中へ矩形を移す
        /// </summary>
        public static void CheckScreen(ref int left, ref int top, ref int right, ref int bottom)
        {
            var rc = new RECT { left = left, top = top, right = right, bottom = bottom };
            // The work area is that of the monitor nearest to the rectangle.
            Rect work = WorkArea(MonitorFromRect(ref rc, MONITOR_DEFAULTTONEAREST));
            int dx = 0, dy = 0;
            // When the right edge sticks out, the rectangle is shifted left: work 0..1920 and a
            // rectangle 1800..2100 give dx = −180, so it ends at 1620..1920.
            if (work.Right < right) dx = (int)work.Right - right;
            // This check runs after the right-edge shift, so the left edge wins: a rectangle
            // −100..2000 first gets dx = −80, then dx = 100, and ends at 0..2100.
            if (left + dx < work.Left) dx = (int)work.Left - left;
            // The vertical shift follows the same order, and the top edge wins.
            if (work.Bottom < bottom) dy = (int)work.Bottom - bottom;
            if (top + dy < work.Top) dy = (int)work.Top - top;
            left += dx;
            right += dx;
            top += dy;
            bottom += dy;
        }
    }

    /// <summary>
    /// モニターごとの DPI
    /// </summary>
    public static class DpiHelper
    {
        private const int MDT_EFFECTIVE_DPI = 0;

        [DllImport("shcore.dll")]
        private static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);

        /// <summary>
        /// pos を含む (なければいちばん近い) モニターの作業領域 (ピクセル) と、その DPI
        /// </summary>
        public static Rect ScreenArea(Point pos, out DpiScale dpi)
        {
            IntPtr monitor = Win32API.MonitorFromPoint(pos);
            // A scale of 1.0 is used when GetDpiForMonitor fails, that is, when it returns a
            // nonzero HRESULT.
            dpi = new DpiScale(1.0, 1.0);
            if (0 == GetDpiForMonitor(monitor, MDT_EFFECTIVE_DPI, out uint dpiX, out uint dpiY))
            {
                // The effective DPI is divided by 96, so 144 dpi gives a scale of 1.5.
                dpi = new DpiScale(dpiX / 96.0, dpiY / 96.0);
            }
            // The work area is in pixels; the caller divides by dpi to get WPF units.
            return Win32API.WorkArea(monitor);
        }
    }
}
