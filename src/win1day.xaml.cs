/*
 * A single-day board for index 0 to 7 that wraps the _1day control. The constructor sets the
 * parameters, loads the data, places the board and disables the button at either end. The arrow
 * keys call on() on Before or After, run that button's click handler and ask BoardDispEvent for
 * the neighbouring day. Voice, speech, data and color calls are forwarded to _1day, and its
 * talking text is passed on through TalkingEvent.
 */
using ControlLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WeatherBoard
{
    /// <summary>
    /// Win1Day.xaml の相互作用ロジック
    /// </summary>
    public partial class Win1Day : BoardControl
    {
        public Win1Day(WeatherData data, int index, DPoint pos)
        {
            InitializeComponent();

            // Unlike the other boards, which pass -1 for both coordinates, this passes the
            // position held in pos.
            InitParam(BoardType._1Days, index, pos.x, pos.y);

            // InitParam must come first because OnSetData reads Index.
            OnSetData(data);
            SetPosition(offset, rotation, scale);

            // The board takes the size of its inner control.
            Width = _1day.Width;
            Height = _1day.Height;

            //ボタン設定
            if (Index == 0) Before.IsEnabled = false;
            // 7 is the highest index, which matches the 7 <= Index guard in AfterDay_Click.
            if (Index == 7) After.IsEnabled = false;
        }

        public override void Board_KeyDown(KeyEventArgs e)
        {
            // The key is marked handled even at either end, where the click handler returns
            // without a request.
            if (Key.Left == e.Key) { Before.on(); BeforeDay_Click(this, new RoutedEventArgs()); e.Handled = true; }
            if (Key.Right == e.Key) { After.on(); AfterDay_Click(this, new RoutedEventArgs()); e.Handled = true; }
        }

        public override void OnVoiceSetting()
        {
            _1day.SetVoice();
        }
        public override bool OnSpeeking(int no)
        {
            // Only the board whose Index equals no speaks; every other board returns false without
            // calling _1day.
            if (no != Index) return false;
            return _1day.Speeking();
        }
        public override void OnSetData(WeatherData data)
        {
            _1day.SetData(data, Index);
        }
        /// <summary>
        /// The dark flag is not used; the colors are rebuilt from the current Trans state.
        /// </summary>
        public override void SetColor(bool dark)
        {
            SetBackground(Trans);
        }

        public override void FrameColor(Brush brus)
        {
            // While the board is transparent, the frame brush is left unchanged.
            if (!Trans) frame.BorderBrush = brus;
        }

        public override void SetBackground(bool trans)
        {
            SetBackground(frame);
            _1day.SetBackground(trans);
        }

        void Day_EventTalking(object sender, TalkingArgs e)
        {
            TalkingEvent(e.Text);
        }
        private void BeforeDay_Click(object sender, RoutedEventArgs e)
        {
            if (Index < 1) return;
            // For example, at Index 3 this asks for a _1Days board at index 2, and at Index 0 the
            // guard returns first. The request passes false, as Win3Days and Win7Days do for their
            // own button requests.
            BoardDispEvent(new DispEventArgs(BoardType._1Days, true, Index - 1), false);
        }
        private void AfterDay_Click(object sender, RoutedEventArgs e)
        {
            if (7 <= Index) return;
            BoardDispEvent(new DispEventArgs(BoardType._1Days, true, Index + 1), false);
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
