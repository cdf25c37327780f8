/*
 * A board that pairs two six-hour panels, _Today at index 0 and _Tomrw at index 1, both filled
 * from one WeatherData. Every voice, data and background call is applied to both panels. A click
 * on either panel's title swaps to a single-panel _6Hour1 board for that index through
 * BoardChangeEvent. Both arrow keys lead to the base Local call, with the matching button as
 * sender.
 */
using ControlLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WeatherBoard
{
    /// <summary>
    /// Win6Hour.xaml の相互作用ロジック
    /// </summary>
    public partial class Win6Hour : BoardControl
    {
        public Win6Hour(WeatherData data)
        {
            InitializeComponent();

            InitParam(BoardType._6Hour, 0, -1, -1);

            OnSetData(data);
            SetPosition(offset, rotation, scale);

            _Today.SetToolTip("単体で表示する");
            _Tomrw.SetToolTip("単体で表示する");
            Width = _Today.Width;
            // The two panels stand one above the other, less 20, so a 200-high panel gives a board
            // height of 380.
            Height = _Today.Height * 2 - 20;
        }

        public override void Board_KeyDown(KeyEventArgs e)
        {
            if (Key.Left == e.Key) { left.on(); LocalButton_Click(left, new RoutedEventArgs()); e.Handled = true; }
            if (Key.Right == e.Key) { right.on(); LocalButton_Click(right, new RoutedEventArgs()); e.Handled = true; }
        }

        public override void OnVoiceSetting()
        {
            _Today.SetVoice();
            _Tomrw.SetVoice();
        }
        public override void OnSetData(WeatherData data)
        {
            // Both panels get the same data; only the index and the third argument differ.
            _Today.SetData(data, 0, true);
            _Tomrw.SetData(data, 1, false);
        }
        public override void SetColor(bool dark)
        {
            // The dark flag is not used; the colors follow Trans.
            SetBackground(Trans);
        }

        public override void FrameColor(Brush brus)
        {
            if (!Trans) frame.BorderBrush = brus;
        }

        public override void SetBackground(bool trans)
        {
            // The base frame is set first, and then each panel receives the same trans flag.
            SetBackground(frame);

            _Today.SetBackground(trans);
            _Tomrw.SetBackground(trans);
        }

        private void LocalButton_Click(object sender, RoutedEventArgs e)
        {
            Local(sender, true);
        }
        private void TodayTitle_Click(object sender, EventArgs e)
        {
            // Index 0 here matches Win6HourAlone, where index 0 disables Before.
            BoardChangeEvent(BoardType._6Hour1, 0);
        }
        private void TomrwTitle_Click(object sender, EventArgs e)
        {
            BoardChangeEvent(BoardType._6Hour1, 1);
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
