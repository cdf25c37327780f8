using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace ControlLibrary
{
    /// <summary>
    /// メッセージボックスとポップアップ表示
    /// </summary>
    public static class MsgBox
    {
        /// <summary>メッセージボックス (owner が null ならオーナーなし)</summary>
        public static MessageBoxResult Show(Window owner, string text, string caption,
            MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(owner, text, caption, button, icon, MessageBoxResult.None, Rect.Empty);
        }

        /// <summary>既定の答えを指定し、area (物理ピクセル) の中央に出すメッセージボックス</summary>
        public static MessageBoxResult Show(Window owner, string text, string caption,
            MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, Rect area)
        {
            if (!area.IsEmpty && area.Width > 0 && area.Height > 0)
                Hook(area);
            try
            {
                return owner != null
                    ? MessageBox.Show(owner, text, caption, button, icon, defaultResult)
                    : MessageBox.Show(text, caption, button, icon, defaultResult);
            }
            finally
            {
                Unhook();
            }
        }

        private static ToolTip _tip;

        /// <summary>target の上に text を msec ミリ秒だけ表示する</summary>
        public static void PopupTip(UIElement target, string text, PlacementMode placement, int msec, int fontSize)
        {
            if (_tip != null)
                _tip.IsOpen = false;

            // target が無いときはマウス位置に出す
            var tip = new ToolTip
            {
                Content = text,
                FontSize = fontSize,
                PlacementTarget = target,
                Placement = target != null ? placement : PlacementMode.Mouse,
            };
            tip.IsOpen = true;
            _tip = tip;

            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Math.Max(msec, 1)) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                tip.IsOpen = false;
                if (_tip == tip)
                    _tip = null;
            };
            timer.Start();
        }

        // ---- メッセージボックスの位置決め (CBT フック) ----------------------

        private const int WH_CBT = 5;
        private const int HCBT_ACTIVATE = 5;
        private const uint SWP_NOSIZE = 0x0001, SWP_NOZORDER = 0x0004, SWP_NOACTIVATE = 0x0010;

        private delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc proc, IntPtr hMod, uint threadId);
        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hook);
        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);
        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr after, int x, int y, int cx, int cy, uint flags);
        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        private static readonly HookProc _proc = CbtProc;   // GC から守るため保持
        private static IntPtr _hook;
        private static Rect _area;

        /// <summary>次に開くウィンドウ (メッセージボックス) を area の中央へ動かすフック</summary>
        private static void Hook(Rect area)
        {
            Unhook();
            _area = area;
            _hook = SetWindowsHookEx(WH_CBT, _proc, IntPtr.Zero, GetCurrentThreadId());
        }

        private static void Unhook()
        {
            if (_hook == IntPtr.Zero)
                return;
            UnhookWindowsHookEx(_hook);
            _hook = IntPtr.Zero;
        }

        private static IntPtr CbtProc(int code, IntPtr wParam, IntPtr lParam)
        {
            var hook = _hook;
            if (code == HCBT_ACTIVATE)
            {
                // 座標はどちらも物理ピクセルなので DPI 変換は不要
                if (GetWindowRect(wParam, out var rc))
                {
                    int x = (int)(_area.Left + (_area.Width - (rc.Right - rc.Left)) / 2);
                    int y = (int)(_area.Top + (_area.Height - (rc.Bottom - rc.Top)) / 2);
                    SetWindowPos(wParam, IntPtr.Zero, x, y, 0, 0, SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE);
                }
                Unhook();
            }
            return CallNextHookEx(hook, code, wParam, lParam);
        }
    }
}
