/*
 * A three-day board that wraps _3days and is created at index 0 with -1 for both coordinates. The
 * Left key or left button calls the base Local, and the Right key or 7-day button asks for the
 * _7Days board. Display requests raised by the inner control arrive in Days_EventDisp. Voice,
 * speech, data and color calls are forwarded to _3days, and its talking text is relayed by
 * TalkingEvent.
 */
using ControlLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WeatherBoard
{
    /// <summary>
    /// Win3Days.xaml の相互作用ロジック
    /// </summary>
    public partial class Win3Days : BoardControl
    {
        public Win3Days(WeatherData data)
        {
            InitializeComponent();

            InitParam(BoardType._3Days, 0, -1, -1);

            // OnSetData runs after InitParam and before SetPosition.
            OnSetData(data);
            SetPosition(offset, rotation, scale);

            Width = _3days.Width;
            Height = _3days.Height;
        }

        public override void Board_KeyDown(KeyEventArgs e)
        {
            // Each key calls on() on the matching button, runs that button's click handler with
            // the button as sender, and marks the key handled.
            if (Key.Left == e.Key) { left.on(); LocalButton_Click(left, new RoutedEventArgs()); e.Handled = true; }
            if (Key.Right == e.Key) { right.on(); Day7Button_Click(right, new RoutedEventArgs()); e.Handled = true; }
        }

        public override void OnVoiceSetting()
        {
            _3days.SetVoice();
        }

        public override bool OnSpeeking(int no)
        {
            // The number is passed to _3days without a check, unlike Win1Day, which compares it
            // with Index.
            return _3days.Speeking(no);
        }
        public override void OnSetData(WeatherData data)
        {
            _3days.SetData(data);
        }
        public override void SetColor(bool dark)
        {
            // The dark flag is not used; the current Trans state decides the colors.
            SetBackground(Trans);
        }

        public override void FrameColor(Brush brus)
        {
            if (!Trans) frame.BorderBrush = brus;
        }

        private void LocalButton_Click(object sender, RoutedEventArgs e)
        {
            Local(sender, true);
        }
        public override void SetBackground(bool trans)
        {
            SetBackground(frame);
            _3days.SetBackground(trans);
        }
        private void Day7Button_Click(object sender, RoutedEventArgs e)
        {
            // This request passes false, while requests from the inner control go through
            // Days_EventDisp with true.
            BoardDispEvent(new DispEventArgs(BoardType._7Days, true, 0), false);
        }
        void Days_EventDisp(object sender, DispEventArgs e)
        {
            BoardDispEvent(e, true);
        }
        void Days_EventTalking(object sender, TalkingArgs e)
        {
            TalkingEvent(e.Text);
        }
        private void TransButton_Click(object sender, RoutedEventArgs e)
        {
            Transparent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
