/*
 * Base for a board control hosted in its own window. It loads per-board settings (scale, shown
 * flag, transparency, opacity, position) keyed by board type and index, paints backgrounds from a
 * colour palette in static fields that every board shares, and runs the show and hide animations.
 * A derived class must hand its transforms to SetPosition before Scale, Animation or the
 * completion handler run, because all three use them. Animation starts a storyboard whose
 * completion handler resets the transforms; after a hide it also hides the window and raises
 * EventClose. The other public methods raise events so the owner can show other boards, speak text
 * or react to colour changes.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Ctrl = ControlLibrary;

/// @file BoardControl.cs
/// @brief 電光掲示板の共通処理
/// @date 2017/12/6 

namespace WeatherBoard
{
    public abstract class BoardControl : ContentControl
    {
        /// <summary>
        /// Unknown until InitParam runs; together with Index it selects the settings entry that
        /// InitParam reads and SaveData writes.
        /// </summary>
        public BoardType Type { get; protected set; } = BoardType._Unknown;
        public int Index { get; private set; }
        /// <summary>
        /// Scale factor for both axes, kept within 0.5 to 2.0 by SetScale; it is where the show
        /// animation ends and where the hide animation starts.
        /// </summary>
        public double Rate { get; private set; } = 1.0;
        public bool Disp { get; private set; }
        public bool Trans { get; private set; }
        /// <summary>
        /// Background opacity in percent, 0 to 100 when set through SetOpacity; SetBackground turns
        /// it into the alpha byte.
        /// </summary>
        public int Opaci { get; private set; }
        public Point TopLeft { get; private set; } = new Point(0, 0);

        public event EventPointHandler EventLocal;
        public event EventCloseHandler EventClose;
        public event EventBoardHandler EventBoard;
        public event Ctrl.EventTalkingHandler EventTalking;
        public event EventDispHandler EventDisp;
        public event EventHandler EventColor;

        /// <summary>
        /// Inclusive scale bounds; Scale moves by STEP_RATE per call, so one step up from 1.00
        /// gives 1.01.
        /// </summary>
        private const double MAX_SCALE = 2.0;
        private const double MIN_SCALE = 0.5;
        private const double STEP_RATE = 0.01;

        /// <summary>
        /// Set while this board's storyboard runs and cleared in OpacityCompleted; Animation drops
        /// new requests while it is true.
        /// </summary>
        private bool _bAnimate = false;
        /// <summary>
        /// Number of animations running across all boards: raised when an animation starts and
        /// lowered when its storyboard completes, both under lockObj.
        /// </summary>
        public static int _animation { get; private set; } = 0;
        /// <summary>
        /// Counter shared by all boards and advanced by each Auto or Slide animation; its low three
        /// bits choose which transforms animate.
        /// </summary>
        public static int _pattern { get; private set; } = 0;
        private static readonly object lockObj = new object();
        /// <summary>
        /// Palette shared by every board; InitColor loads it from settings and ChangeTheme
        /// overrides five entries for the dark theme.
        /// </summary>
        public static Color xTextColor = Colors.Black;
        public static Color xBackColor = Colors.White;
        public static Color xLineColor = Colors.SkyBlue;
        public static Color xRowBColor = Colors.Lavender;
        public static Color xComBColor = Colors.WhiteSmoke;
        public static Color xMaxTColor = Colors.Red;
        public static Color xMinTColor = Colors.Blue;
        public static Color xWakuColor = Colors.LightGray;
        public static Color xActvColor = Colors.Plum;
        /// <summary>
        /// Direction of the latest accepted animation; OpacityCompleted reads it to set the final
        /// opacity and visibility and to decide whether to close.
        /// </summary>
        private bool _show;

        protected RotateTransform _rotation;
        protected ScaleTransform _scale;
        protected TranslateTransform _offset;

        public BoardControl()
        {
        }
        public abstract void SetColor(bool dark);
        public abstract void FrameColor(Brush brs);

        /// <summary>
        /// Starts the board fully transparent and collapsed so it stays hidden until Animation
        /// shows it, then copies the stored values when a settings entry exists for this type and
        /// index.
        /// </summary>
        public void InitParam(BoardType type, int index = 0, int x = -1, int y = -1)
        {
            Type = type;
            Index = index;
            this.Opacity = 0;
            this.Visibility = Visibility.Collapsed;

            var par = Properties.Settings.Default.GetParam(Type, Index);
            if (par != null)
            {
                Rate = par._rate;
                Disp = par._disp;
                Trans = par._trans;
                Opaci = par._opaci;
                TopLeft = new Point(par._pos.x, par._pos.y);
            }

            // The caller's coordinates are used only when both stored coordinates are -1: stored
            // (-1, -1) with x = 100, y = 50 gives TopLeft (100, 50), while stored (-1, 20) is
            // kept.
            if (-1 == TopLeft.X)
            {
                if (-1 == TopLeft.Y)
                {
                    TopLeft = new Point(x, y);
                }
            }
        }

        /// <summary>
        /// Loads all nine colours from settings, then applies the current theme, which in dark mode
        /// replaces the text, line, back, row and comment colours again.
        /// </summary>
        public static void InitColor()
        {
            xTextColor = Properties.Settings.Default.TextColor;
            xBackColor = Properties.Settings.Default.BackColor;
            xLineColor = Properties.Settings.Default.LineColor;
            xRowBColor = Properties.Settings.Default.RowBColor;
            xComBColor = Properties.Settings.Default.ComBColor;
            xMaxTColor = Properties.Settings.Default.MaxTColor;
            xMinTColor = Properties.Settings.Default.MinTColor;
            xWakuColor = Properties.Settings.Default.WakuColor;
            xActvColor = Properties.Settings.Default.ActvColor;
            ChangeTheme(App.DarkMode);
        }

        /// <summary>
        /// Only five colours depend on the theme; max, min, frame and active colours keep their
        /// settings values. In light mode the five are reloaded from settings, so switching from
        /// dark to light restores them.
        /// </summary>
        public static void ChangeTheme(bool dark)
        {
            if (dark)
            {
                xTextColor = Colors.White;
                xLineColor = Colors.Black;
                xBackColor = Colors.Black;
                xRowBColor = Colors.Black;
                xComBColor = Colors.Black;
            }
            else
            {
                xTextColor = Properties.Settings.Default.TextColor;
                xLineColor = Properties.Settings.Default.LineColor;
                xBackColor = Properties.Settings.Default.BackColor;
                xRowBColor = Properties.Settings.Default.RowBColor;
                xComBColor = Properties.Settings.Default.ComBColor;
            }
            // Passes the theme to the shared library controls; the scroll theme receives the
            // background colour chosen above.
            Ctrl.ColorTheme.DarkForce(dark, !dark);
            Ctrl.ColorTheme.MenuTheme(dark);
            Ctrl.ColorTheme.ToolTipTheme(dark);
            Ctrl.ColorTheme.ScrollTheme(dark, xBackColor);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        public virtual void OnVoiceSetting()
        {
        }

        public virtual bool OnSpeeking(int no)
        {
            return false;
        }

        public virtual void OnSetData(WeatherData data)
        {
        }

        public virtual void SetBackground(bool trans)
        {
        }

        public virtual void Board_KeyDown(KeyEventArgs e)
        {
        }

        /// <summary>
        /// Reset returns to 1.0; otherwise the current X scale moves by one step. At 2.00 a step up
        /// yields 2.01, which SetScale rejects, so the scale stays at 2.00.
        /// </summary>
        public void Scale(bool up, bool reset)
        {
            double rate = 1.0;
            if (!reset)
            {
                rate = _scale.ScaleX;
                rate += up ? STEP_RATE : -STEP_RATE;
            }
            SetScale(rate);
        }

        /// <summary>
        /// Replaces an out-of-range rate with 1.0 rather than clamping it: 3.0 becomes 1.0, while
        /// 0.5 and 2.0 are kept because the bounds are inclusive.
        /// </summary>
        public static void VerifyScale(ref double rate)
        {
            if (rate < BoardControl.MIN_SCALE || BoardControl.MAX_SCALE < rate)
            {
                rate = 1.0;
            }
        }

        /// <summary>
        /// Out-of-range values are dropped silently; an accepted value updates both axes and Rate,
        /// so SaveData stores it.
        /// </summary>
        private void SetScale(double rate)
        {
            if (rate < BoardControl.MIN_SCALE || BoardControl.MAX_SCALE < rate)
            {
                return;
            }
            _scale.ScaleY = _scale.ScaleX = Rate = rate;
        }

        /// <summary>
        /// Flips the transparency flag. With sync, only the background is repainted. Otherwise the
        /// owning BoardWindow is told to open or close its popup, unless the background colour is
        /// itself Transparent, and the frame is painted in the active colour.
        /// </summary>
        public void Transparent(bool sync = false)
        {
            Trans = !Trans;

            if (sync)
            {
                SetBackground(Trans);
                return;
            }

            var win = Window.GetWindow(this) as BoardWindow;
            if (null != win && Colors.Transparent != xBackColor)
            {
                win.PopupOpen(Trans);
            }
            SetBackground(Trans);
            FrameColor(new SolidColorBrush(xActvColor));
        }

        public void SaveDisp(bool disp)
        {
            Disp = disp;
        }

        /// <summary>
        /// Copies the current values and the given position into the settings entry for this type
        /// and index; when no entry exists, nothing is stored.
        /// </summary>
        public void SaveData(Ctrl.DPoint pos)
        {
            var par = Properties.Settings.Default.GetParam(Type, Index);
            if (par != null)
            {
                par._rate = Rate;
                par._disp = Disp;
                par._trans = Trans;
                par._opaci = Opaci;
                par._pos = pos;
            }
        }

        protected void ChangeColor()
        {
            EventColor?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Raises EventLocal with the screen position of the button's top-left corner; senders that
        /// are not buttons are ignored.
        /// </summary>
        protected void Local(object obj, bool local = true)
        {
            var button = obj as Button;
            if (null == button)
            {
                return;
            }
            EventLocal?.Invoke(this, new PointEventArgs(button.PointToScreen(new Point(0.0, 0.0)), true, local));
        }

        /// <summary>
        /// Returns at once; on the UI thread it waits 100 ms and then activates the hosting window,
        /// if there is one.
        /// </summary>
        public void Active()
        {
            this.Dispatcher.InvokeAsync(async () =>
            {
                await Task.Delay(100);
                Window.GetWindow(this)?.Activate();
            });
        }

        /// <summary>
        /// Hides with the None type: a 100 ms animation of scale and opacity without rotation,
        /// after which OpacityCompleted hides the window and raises EventClose.
        /// </summary>
        protected void Close()
        {
            Animation(false, AnimationType.None);
        }

        /// <summary>
        /// Marks the board as not displayed before notifying listeners, so a later SaveData stores
        /// it as hidden.
        /// </summary>
        protected void CloseEvent()
        {
            SaveDisp(false);
            EventClose?.Invoke(this, new DispEventArgs(Type, false, 0, -1, -1, AnimationType.Auto));
        }

        /// <summary>
        /// Must run before any scaling or animation; it also applies the loaded Rate and
        /// transparency to the new transforms right away.
        /// </summary>
        protected void SetPosition(TranslateTransform offset, RotateTransform rotation, ScaleTransform scale)
        {
            _offset = offset;
            _rotation = rotation;
            _scale = scale;
            SetScale(Rate);
            SetBackground(Trans);
        }

        protected void SetBackground(Border frame)
        {
            // In transparent mode the back colour keeps its RGB, gets alpha 255 × Opaci / 100
            // truncated (Opaci 40 gives 102), and the border is hidden; a Transparent back colour
            // takes the opaque branch instead.
            if (Trans && Colors.Transparent != xBackColor)
            {
                var col = xBackColor;
                col.A = (byte)(255 * Opaci/100.0);
                frame.Background = new SolidColorBrush(col);
                frame.BorderBrush = Brushes.Transparent;
            }
            else
            {
                frame.BorderBrush = new SolidColorBrush(xWakuColor);
                frame.Background = new SolidColorBrush(xBackColor);
            }
        }

        public void SetOpacity(int opaci)
        {
            // Clamps to 0 to 100, so 150 becomes 100 and -5 becomes 0, then repaints.
            Opaci = opaci < 0 ? 0 : 100 < opaci ? 100 : opaci;
            SetBackground(Trans);
        }

        /// <summary>
        /// アニメーション開始
        /// </summary>
        /// <param name="type">表示種別</param>
        public void Animation(bool show, AnimationType type)
        {
            // Showing with None skips the storyboard: the board becomes visible, opaque and active
            // at once, without touching _bAnimate or the counter.
            if (show)
            {
                ////表示アニメ開始
                this.Visibility = Visibility.Visible;
                if (AnimationType.None == type)
                {
                    _show = show;
                    this.Opacity = 1;
                    Active();
                    return;
                }
            }

            // A second request while this board is animating is dropped, including a hide that
            // arrives during a show; _show keeps the running animation's direction.
            if (_bAnimate)
            {
                return;
            }
            _show = show;
            lock (lockObj)
            {
                _animation++;
            }
            _bAnimate = true;

            bool bRotate = true, bScaleX = true, bScaleY = true;
            // Auto advances the shared counter and reads its bits: 1 rotates and scales both axes,
            // 2 scales X only, 4 scales Y only, 6 scales both, and 8 animates opacity alone.
            // Rotation always brings both scales.
            if (AnimationType.Auto == type)
            {
                lock (lockObj)
                {
                    _pattern++;
                }
                bRotate = 0 != (_pattern & 0b01);
                bScaleX = bRotate || 0 != (_pattern & 0b10);
                bScaleY = bRotate || 0 != (_pattern & 0b100);
            }
            else if (AnimationType.Rotate == type)
            {
                bRotate = true;
                bScaleX = true;
                bScaleY = true;
            }
            else if (AnimationType.Slide == type)
            {
                lock (lockObj)
                {
                    _pattern++;
                }
                // Slide never rotates and uses only bits 2 and 4 of the counter, so a counter of 1
                // or 8 leaves opacity as the only effect.
                bRotate = false;
                bScaleX = 0 != (_pattern & 0b10);
                bScaleY = 0 != (_pattern & 0b100);
            }
            else if (AnimationType.None == type)
            {
                // None scales both axes without rotating; only hides reach this branch, because a
                // None show has already returned.
                bRotate = false;
                bScaleX = true;
                bScaleY = true;
            }

            // Shows last 1000 ms, hides 800 ms and a None hide 100 ms; every animation starts
            // after a 50 ms delay.
            int time = show ? 1000 : (AnimationType.None != type) ? 800 : 100;
            var duration = new Duration(TimeSpan.FromMilliseconds(time));
            var delay = TimeSpan.FromMilliseconds(50);

            EasingFunctionBase easing;
            // Hides use BackEase, which in EaseInOut briefly moves beyond the start and end
            // values.
            if (_show)
            {
                easing = new CubicEase();
            }
            else
            {
                easing = new BackEase();
            }
            easing.EasingMode = EasingMode.EaseInOut;

            Storyboard storyboard = new Storyboard();

            // Rotation and scale animations start directly on the transforms and are not
            // storyboard children; only the opacity animation belongs to the storyboard, so its
            // Completed event marks the end of the whole effect.
            if (bRotate)
            {
                _rotation.CenterX = this.Width / 2.0;
                _rotation.CenterY = this.Height / 2.0;
                DoubleAnimation rotate = new DoubleAnimation();
                rotate.From = 0;
                rotate.To = 360;
                rotate.Duration = duration;
                rotate.BeginTime = delay;
                rotate.EasingFunction = easing;
                Storyboard.SetTarget(rotate, _rotation);
                Storyboard.SetTargetProperty(rotate, new PropertyPath("Angle"));
                _rotation.BeginAnimation(RotateTransform.AngleProperty, rotate);
            }

            if (bScaleX)
            {
                DoubleAnimation scaleX = new DoubleAnimation();
                // Showing grows from 0.2 to Rate; hiding shrinks from Rate to 0.2.
                scaleX.From = _show ? 0.2 : Rate;
                scaleX.To = _show ? Rate : 0.2;
                scaleX.Duration = duration;
                scaleX.BeginTime = delay;
                scaleX.EasingFunction = easing;
                Storyboard.SetTarget(scaleX, _scale);
                Storyboard.SetTargetProperty(scaleX, new PropertyPath("ScaleX"));
                _scale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleX);
            }

            if (bScaleY)
            {
                DoubleAnimation scaleY = new DoubleAnimation();
                scaleY.From = _show ? 0.2 : Rate;
                scaleY.To = _show ? Rate : 0.2;
                scaleY.Duration = duration;
                scaleY.BeginTime = delay;
                scaleY.EasingFunction = easing;
                Storyboard.SetTarget(scaleY, _scale);
                Storyboard.SetTargetProperty(scaleY, new PropertyPath("ScaleY"));
                _scale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleY);
            }

            DoubleAnimation opacity = new DoubleAnimation();
            opacity.From = _show ? 0 : 1;
            opacity.To = _show ? 1 : 0;
            opacity.Duration = duration;
            opacity.BeginTime = delay;
            opacity.EasingFunction = easing;

            Storyboard.SetTarget(opacity, this);
            Storyboard.SetTargetProperty(opacity, new PropertyPath("Opacity"));
            storyboard.Children.Add(opacity);
            storyboard.Completed += new EventHandler(OpacityCompleted);
            storyboard.Begin(this);
        }

        /// <summary>
        /// Finishes an animation: the offset is saved first, every animation is removed, the final
        /// values are written, and the offset is put back.
        /// </summary>
        private void OpacityCompleted(object sender, EventArgs e)
        {
            double x = _offset.X;
            double y = _offset.Y;

            // The animation must be removed before the local value is written, because an
            // animation holding its end value would keep overriding it.
            this.BeginAnimation(ContentControl.OpacityProperty, null);
            this.Opacity = _show ? 1 : 0;
            this.Visibility = _show ? Visibility.Visible : Visibility.Collapsed;

            _offset.BeginAnimation(TranslateTransform.XProperty, null);
            _offset.BeginAnimation(TranslateTransform.YProperty, null);
            _rotation.BeginAnimation(RotateTransform.AngleProperty, null);
            _scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            _scale.BeginAnimation(ScaleTransform.ScaleYProperty, null);

            // Rotation returns to zero and scale to Rate, so a later show or Scale starts from the
            // resting state.
            _rotation.Angle = 0.0;
            _rotation.CenterX = 0.0;
            _rotation.CenterY = 0.0;
            _scale.ScaleX = Rate;
            _scale.ScaleY = Rate;

            _offset.X = x;
            _offset.Y = y;

            if (_show)
            {
                Active();
            }
            else
            {
                // After a hide, the window itself is hidden and EventClose is raised through
                // CloseEvent.
                var win = Window.GetWindow(this);
                if (null != win)
                {
                    win.Visibility = Visibility.Hidden;
                }
                CloseEvent();
            }

            // Cleared only after CloseEvent, so an Animation call made by an EventClose handler is
            // dropped.
            _bAnimate = false;
            lock (lockObj)
            {
                _animation--;
            }
        }

        /// <summary>
        /// Asks listeners to show the board of the given type and index with an Auto animation,
        /// passing -1, -1 as the position.
        /// </summary>
        public void BoardChangeEvent(BoardType type, int index = 0)
        {
            EventBoard?.Invoke(this, new DispEventArgs(type, true, index, -1, -1, AnimationType.Auto));
        }

        /// <summary>
        /// Raised only when a handler is attached. With toggle, the main window reports whether
        /// that board is shown and the request carries the opposite state, keeping the other fields
        /// of e.
        /// </summary>
        public void BoardDispEvent(DispEventArgs e, bool toggle = false)
        {
            if (null != EventDisp)
            {
                if (toggle)
                {
                    var on = (Application.Current.MainWindow as MainWindow).isDisp(e.Type, e.Index);
                    EventDisp(this, new DispEventArgs(e.Type, !on, e.Index, e.Pos.x, e.Pos.y, e.Anime));
                }
                else
                {
                    EventDisp(this, e);
                }
            }
        }
        public void TalkingEvent(string msg)
        {
            EventTalking?.Invoke(this, new Ctrl.TalkingArgs(msg));
        }
    }
}
