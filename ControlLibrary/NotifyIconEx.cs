/*
 * Shows a tray icon through the Windows Forms NotifyIcon and opens a WPF ContextMenu at the mouse
 * pointer when the icon is right-clicked. The constructor makes the icon visible straight away, so
 * Dispose has to be called to take it out of the tray. The ContextMenu property is read again on
 * every click, so it can be replaced or set to null at any time.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace NotifyIconMsg
{
    /// <summary>
    /// タスクトレイのアイコン (右クリックで WPF のコンテキストメニュー)
    /// </summary>
    public class NotifyIconEx : IDisposable
    {
        /// <summary>
        /// Created in the constructor and set to null by Dispose, which is how a second Dispose
        /// call knows there is nothing left to do.
        /// </summary>
        private System.Windows.Forms.NotifyIcon _notify;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>右クリックで開くメニュー</summary>
        public ContextMenu ContextMenu { get; set; }

        public NotifyIconEx(Uri icon, string text, ContextMenu menu)
        {
            ContextMenu = menu;
            _notify = new System.Windows.Forms.NotifyIcon();
            // When no resource info comes back, the icon stays without an image but the tooltip
            // and click handling are still set up.
            var info = Application.GetResourceStream(icon);
            if (info != null)
            {
                using (var stream = info.Stream)
                    _notify.Icon = new System.Drawing.Icon(stream, System.Windows.Forms.SystemInformation.SmallIconSize);
            }
            // ツールチップは 127 文字まで
            text = text ?? "";
            // A 200-character text keeps only its first 127 characters, and a null text becomes an
            // empty tooltip.
            _notify.Text = text.Length > 127 ? text.Substring(0, 127) : text;
            _notify.MouseUp += Notify_MouseUp;
            _notify.Visible = true;
        }

        private void Notify_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Left clicks, and clicks while no menu is assigned, are ignored.
            if (e.Button != System.Windows.Forms.MouseButtons.Right || ContextMenu == null)
                return;
            ContextMenu.Placement = PlacementMode.MousePoint;
            ContextMenu.StaysOpen = false;
            // The menu is opened before PresentationSource is looked up, because the popup only
            // has its own window handle once it is open.
            ContextMenu.IsOpen = true;
            // メニューの外をクリックしたら閉じるように前面にする
            if (PresentationSource.FromVisual(ContextMenu) is HwndSource source)
                SetForegroundWindow(source.Handle);
            ContextMenu.Focus();
        }

        /// <summary>アイコンを消して解放する</summary>
        public void Dispose()
        {
            if (_notify == null)
                return;
            // The handler is removed and the icon hidden before disposing, so the icon leaves the
            // tray and no click can reach a half-released object.
            _notify.MouseUp -= Notify_MouseUp;
            _notify.Visible = false;
            _notify.Icon?.Dispose();
            _notify.Dispose();
            _notify = null;
        }
    }
}
