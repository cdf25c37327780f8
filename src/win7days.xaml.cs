/*
 * A seven-day board that wraps _7Days and is created at index 0 with -1 for both coordinates. The
 * Left key or 3-day button asks for the _3Days board, mirroring Win3Days, and the Right key or
 * local button calls the base Local. Display requests from the inner control arrive in
 * Days_EventDisp. Voice, data and background calls go to _7Days, and its talking text is relayed
 * by TalkingEvent.
 */
using ControlLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WeatherBoard
{
    /// <summary>
    /// Win7Days.xaml の相互作用ロジック
    /// </summary>
    public partial class Win7Days : BoardControl
    {
        public Win7Days(WeatherData data)
        {
            InitializeComponent();

            InitParam(BoardType._7Days, 0, -1, -1);

            // The data is set between InitParam and SetPosition.
            OnSetData(data);
            SetPosition(offset, rotation, scale);

            Width = _7Days.Width;
            Height = _7Days.Height;
        }

        public override void Board_KeyDown(KeyEventArgs e)
        {
            // The button's on() runs before its click handler, and the key is then marked handled.
            if (Key.Left == e.Key) { left.on(); Day3Button_Click(left, new RoutedEventArgs()); e.Handled = true; }
            if (Key.Right == e.Key) { right.on(); LocalButton_Click(right, new RoutedEventArgs()); e.Handled = true; }
        }


        public override void OnVoiceSetting()
        {
            _7Days.SetVoice();
        }
        public override void OnSetData(WeatherData data)
        {
            _7Days.SetData(data);
        }
        public override void SetColor(bool dark)
        {
            // The dark flag is not used; the colors follow Trans.
            SetBackground(Trans);
        }

        public override void FrameColor(Brush brus)
        {
            // The frame brush is kept unchanged while the board is transparent.
            if (!Trans) frame.BorderBrush = brus;
        }

        private void LocalButton_Click(object sender, RoutedEventArgs e)
        {
            Local(sender, true);
        }
        public override void SetBackground(bool trans)
        {
            SetBackground(frame);
            _7Days.SetBackground(trans);
        }
        private void Day3Button_Click(object sender, RoutedEventArgs e)
        {
            // This request passes false, whereas the inner control's requests in Days_EventDisp
            // pass true.
            BoardDispEvent(new DispEventArgs(BoardType._3Days, true, 0), false);
        }
        void Days_EventDisp(object sender, DispEventArgs e)
        {
            // The arguments from the inner control are forwarded unchanged.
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
