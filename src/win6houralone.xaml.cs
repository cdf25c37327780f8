/*
 * A single six-hour panel for index 0 or 1 that wraps _AloneDay. Before and After move between the
 * two indexes by requesting another _6Hour1 board. The Down key or Towdays button returns to the
 * combined _6Hour board through BoardChangeEvent. Voice, data and background calls go to
 * _AloneDay, and its talking text is relayed with TalkingEvent.
 */
using ControlLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WeatherBoard
{
    /// <summary>
    /// Win6HourAlone.xaml の相互作用ロジック
    /// </summary>
    public partial class Win6HourAlone : BoardControl
    {
        public Win6HourAlone(WeatherData data, int index)
        {
            InitializeComponent();

            // Index is expected to be 0 or 1, and -1 is passed for both coordinates.
            InitParam(BoardType._6Hour1, index, -1, -1);
            OnSetData(data);
            SetPosition(offset, rotation, scale);
            Width = _AloneDay.Width;
            Height = _AloneDay.Height;

            //ボタン設定
            if (Index == 0) Before.IsEnabled = false;
            // With only two indexes, index 0 can only move forward and index 1 only back.
            if (Index == 1) After.IsEnabled = false;

        }

        public override void Board_KeyDown(KeyEventArgs e)
        {
            if (Key.Left == e.Key) { Before.on(); BeforeDay_Click(this, new RoutedEventArgs()); e.Handled = true; }
            if (Key.Right == e.Key) { After.on(); AfterDay_Click(this, new RoutedEventArgs()); e.Handled = true; }
            // Down always returns to the combined board at index 0, whichever index is shown.
            if (Key.Down == e.Key) { Towdays.on(); BoardChange_Click(this, new RoutedEventArgs()); e.Handled = true; }
        }

        public override void OnVoiceSetting()
        {
            _AloneDay.SetVoice();
        }
        public override void OnSetData(WeatherData data)
        {
            // The third argument is true for either index, as for the _Today panel in Win6Hour.
            _AloneDay.SetData(data, Index, true);
        }
        public override void SetColor(bool dark)
        {
            SetBackground(Trans);
        }

        public override void FrameColor(Brush brus)
        {
            if (!Trans) frame.BorderBrush = brus;
        }

        private void BeforeDay_Click(object sender, RoutedEventArgs e)
        {
            // For example, Index 1 requests index 0, and at 0 the guard stops the request.
            if (Index < 1) return;
            BoardDispEvent(new DispEventArgs(BoardType._6Hour1, true, Index - 1), false);
        }
        private void AfterDay_Click(object sender, RoutedEventArgs e)
        {
            // Any Index above 0 returns here, so only index 0 moves forward, to 1.
            if (0 < Index) return;
            BoardDispEvent(new DispEventArgs(BoardType._6Hour1, true, Index + 1), false);
        }

        private void BoardChange_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 is passed regardless of the current Index.
            BoardChangeEvent(BoardType._6Hour, 0);
        }

        public override void SetBackground(bool trans)
        {
            SetBackground(frame);
            _AloneDay.SetBackground(trans);
        }

        void Hours_EventTalking(object sender, TalkingArgs e)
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
