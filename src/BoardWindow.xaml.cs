/*
 * Hosts one BoardControl in a borderless, draggable window and translates between the control's
 * saved position and the window's screen position. On load the control is added, the window is
 * sized from the control size times its Rate plus a border, moved to the saved point (or centered)
 * and kept on screen, and then the show animation runs. Saved positions carry an 8-pixel offset:
 * it is subtracted when placing the window and added back when saving, and saving happens again on
 * close. An opacity popup shows the control's transparency and reports changes through
 * EventOpacity.
 */
using ControlLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace WeatherBoard
{
    /// <summary>
    /// BoardWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class BoardWindow : Window
    {
        /// <summary>
        /// BORDER_SPACE is added to the scaled control size to get the window size; WINDOW_SPACE is
        /// the offset between a stored position and the window's top-left corner.
        /// </summary>
        private const int BORDER_SPACE = 16;
        private const int WINDOW_SPACE = 8;
        public Point OldPos { get; private set; }
        public BoardControl Control { get; private set; }
        public BoardType Type { get { return Control.Type; } }
        public int Index { get { return Control.Index; } }
        public bool Disp { get { return Control.Disp; } }
        private IntPtr Handle
        {
            get { return new WindowInteropHelper(this).Handle; }
        }
        private AnimationType _Anime;

        public event EventHandler? EventActive;

        public BoardWindow(BoardControl control, AnimationType anime = AnimationType.Auto)
        {
            this._Anime = anime;
            this.Control = control;
            Control.FocusVisualStyle = null;
            InitializeComponent();

            this.Loaded += BoardWindow_Loaded;
            this.KeyDown += BoardWindow_KeyDown;
            this.Activated += BoardWindow_Activated;

            this.SourceInitialized += (s, e) =>
            {
                IntPtr hWnd = this.Handle;
                long sty = Win32API.GetWindowLongPtr(hWnd, Win32API.GWL_STYLE);
                // The style is rewritten with this mask applied, clearing the one bit the mask
                // leaves out.
                sty = sty & 0xFFF7FFFFL;
                Win32API.SetWindowLongPtr(hWnd, Win32API.GWL_STYLE, (IntPtr)sty);
            };
            //DragMoveなど ウィンドウが開ときの動作定義
            this.Closing += (s, e) =>
            {
                // The position is saved on every close, so the next load restores it.
                SaveData();
            };

            // ウィンドウをマウスドラッグ
            this.MouseLeftButtonDown += (se, ex) =>
            {
                // Any left click on the window starts a drag move. A guide board can also start a
                // drag from its own menu through EventMove.
                this.DragMove();
            };

            // guide だけはメニューの移動指示も受け止める。
            if (BoardType._Guide == Type)
            {
                var guide = (this.Control as WinGuide);
                if (null != guide)
                {
                    guide.EventMove += (se, ex) =>
                    {
                        this.DragMove();
                    };
                }
            }
        }

        private void BoardWindow_KeyDown(object sender, KeyEventArgs e)
        {
            Control.Board_KeyDown(e);
        }

        private void BoardWindow_Activated(object sender, EventArgs e)
        {
            // アクティブ
            this.EventActive?.Invoke(this, new EventArgs());
        }

        private void BoardWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // コントロールボード組み込み
            GridRoot.Children.Add(Control);

            // サイズ設定
            this.Width = Control.Width * Control.Rate + BORDER_SPACE;
            // Window size is the control size times Rate plus 16. For example, Width 200 at Rate
            // 1.5 gives 316.
            this.Height = Control.Height * Control.Rate + BORDER_SPACE;
            Control.HorizontalAlignment = HorizontalAlignment.Left;
            Control.VerticalAlignment = VerticalAlignment.Top;
            // 表示位置設定
            Point p = this.Control.TopLeft;

            // A stored point of (-1, -1) means no saved position, and the window is centered in
            // the work area.
            if ((-1 == p.X) && (-1 == p.Y))
            {
                Rect wp = SystemParameters.WorkArea;
                p.X = (int)((wp.Width - Width) / 2);
                p.Y = (int)((wp.Height - Height) / 2);
            }
            // The offset added back in SaveData is removed here. CheckScreen can then adjust the
            // rectangle, and SetWindowPos moves the window without resizing it or changing the Z
            // order.
            int left = (int)p.X - WINDOW_SPACE;
            int top = (int)p.Y - WINDOW_SPACE;
            int right = (int)(left + Width);
            int bottom = (int)(top + Height);

            Win32API.CheckScreen(ref left, ref top, ref right, ref bottom);

            Win32API.SetWindowPos(Handle, 0,
                left, top,
                0, 0, Win32API.SWP_NOSIZE | Win32API.SWP_NOZORDER);

            // アニメーション
            Animation(true, this._Anime);
        }

        public void DpiChange(DpiScale oldDpi, DpiScale newDpi)
        {
            // The window is scaled to physical pixels with the old DPI, checked against the
            // screen, and placed there; SetWindowPos takes physical pixels, so at 1.5, Left 100 is
            // placed at 150.
            int left = (int)(this.Left * oldDpi.DpiScaleX);
            int top = (int)(this.Top * oldDpi.DpiScaleY);
            int right = (int)(left + Width * oldDpi.DpiScaleX);
            int bottom = (int)(top + Height * oldDpi.DpiScaleY);

            Win32API.CheckScreen(ref left, ref top, ref right, ref bottom);

            Win32API.SetWindowPos(Handle, 0,
                left, top,
                0, 0, Win32API.SWP_NOSIZE | Win32API.SWP_NOZORDER);
        }
        public void Position(DPoint pos)
        {
            // A stored point is turned into a window corner by subtracting WINDOW_SPACE, matching
            // the load path.
            Position(new Point(pos.x - WINDOW_SPACE, pos.y - WINDOW_SPACE));
        }

        /// <summary>
        /// The window size is converted to physical pixels with the DPI of the screen containing
        /// pos. Only the right and bottom edges are pulled back. With a screen right edge at 1920,
        /// pos.X at 1800 and a width of 200 at scale 1.0, x becomes 1720.
        /// </summary>
        public void Position(Point pos)
        {
            OldPos = pos;
            DpiScale dpi;
            var rect = DpiHelper.ScreenArea(pos, out dpi);
            double x = pos.X;
            double y = pos.Y;
            double Width = this.Width * dpi.DpiScaleX;
            double Height = this.Height * dpi.DpiScaleY;
            if (rect.Left + rect.Width < pos.X + Width)
            {
                x = rect.Left + rect.Width - Width;
            }
            if (rect.Top + rect.Height < pos.Y + Height)
            {
                y = rect.Top + rect.Height - Height;
            }
            Win32API.SetWindowPos(Handle, 0,
                (int)(x), (int)(y),
                0, 0, Win32API.SWP_NOSIZE | Win32API.SWP_NOZORDER);
        }

        /// <summary>
        /// The control changes its own Rate first, and then the window is resized with the same
        /// formula as on load.
        /// </summary>
        public void Scale(bool up, bool reset)
        {
            Control.Scale(up, reset);
            // サイズ調整
            this.Width = Control.Width * Control.Rate + BORDER_SPACE;
            this.Height = Control.Height * Control.Rate + BORDER_SPACE;
        }

        /// <summary>
        /// The show or hide state is saved alongside the animation, so visibility is stored as
        /// well.
        /// </summary>
        public void Animation(bool show, AnimationType type)
        {
            Control.Animation(show, type);
            Control.SaveDisp(show);
        }

        public void SaveData()
        {
            // Left or Top is NaN before the window has a position, and nothing is saved then.
            if (Double.IsNaN(Left) || Double.IsNaN(Top)) return;
            var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
            // This is the reverse of loading: Left 92 at a scale of 1.25 gives 115, plus 8 gives a
            // saved X of 123.
            Point pos = new Point((int)(Left * dpi.DpiScaleX) + WINDOW_SPACE, (int)(Top * dpi.DpiScaleY) + WINDOW_SPACE);
            Control.SaveData(new DPoint((int)pos.X, (int)pos.Y));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            popUp.IsOpen = false;
        }

        public void PopupOpen(bool open)
        {
            popUp.IsOpen = open;
            // The slider shows transparency as 100 minus the opacity, so an opacity of 80 appears
            // as 20. The popup is opened first, so setting the value can run BackOp_ValueChanged.
            BackOp.Value = 100 - Control.Opaci;
        }

        public event EventOpacityHandler EventOpacity;

        private void BackOp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider changes made while the popup is closed are ignored.
            if (false == popUp.IsOpen) { return; }
            // The slider value is converted back to opacity, applied to the control and reported
            // to listeners.
            int curOpaci = 100 - (int)BackOp.Value;
            Control.SetOpacity(curOpaci);
            EventOpacity?.Invoke(this, new OpacityArgs(curOpaci));
        }
    }
}
