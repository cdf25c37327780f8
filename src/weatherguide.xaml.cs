/*
 * Shows one area's weather description with a heading and its issue time, and raises events that
 * the hosting board handles. SetData fills the three text blocks, and SetBackground swaps the
 * binding source that supplies the colors. SetVoice switches the description's cursor and tooltip
 * according to App.Voice. A left click on the description raises EventMove, while Speeking builds
 * the text sent through EventTalking.
 */
using ControlLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WeatherBoard
{
    /// <summary>
    /// WeatherGuide.xaml の相互作用ロジック
    /// </summary>
    public partial class WeatherGuide : UserControl
    {
        public event EventPointHandler EventMove;
        public event EventTalkingHandler EventTalking;

        public WeatherGuide()
        {
            InitializeComponent();

            // A left click on the description raises EventMove; speech goes through text_MouseDown
            // instead.
            descr.MouseLeftButtonDown += descr_MouseLeftButtonDown;
            // Applies App.Voice once at creation, and SetVoice must be called again whenever that
            // setting changes.
            SetVoice();
        }

        public void SetVoice()
        {
            if (App.Voice)
            {
                descr.Cursor = Cursors.Hand;
                descr.ToolTip = "読み上げ";
            }
            else
            {
                descr.Cursor = Cursors.Arrow;
                descr.ToolTip = null;
            }
        }

        void descr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.EventMove != null) this.EventMove(this, new PointEventArgs(new Point(0, 0), true, true));
        }

        public void SetData(WeatherData data)
        {
            local.Text = data.AreaName + "の天気";
            // H is unpadded and mm is padded, so an issue time of 9:05 renders as 9時05分.
            dtime.Text = string.Format("{0:yyyy年M月d日 H時mm分} 発表", data.PublicTime);
            descr.Text = data.Description;
        }

        /// <summary>
        /// Replaces LayoutRoot's DataContext with a new anonymous object whose txColor, bkColor and
        /// lnColor supply the brushes. The text color always comes from BoardControl.xTextColor,
        /// while trans set to true makes the background and line brushes Transparent.
        /// </summary>
        public void SetBackground(bool trans)
        {
            //透明切替全体に反映
            LayoutRoot.DataContext = new
            {
                //文字色
                txColor = new SolidColorBrush(BoardControl.xTextColor),
                //背景色
                bkColor = trans ? Brushes.Transparent : new SolidColorBrush(BoardControl.xBackColor),
                //枠線の色
                lnColor = trans ? Brushes.Transparent : new SolidColorBrush(BoardControl.xLineColor),
            };
        }

        private void text_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Speeking();
        }


        public bool Speeking()
        {
            // Returns false when nothing is subscribed or the description is empty. Otherwise it
            // sends the heading and the description joined by a newline, with each ℃ replaced by
            // ど, so "25℃" is sent as "25ど".
            if (this.EventTalking != null && 0 < descr.Text.Length)
            {
                EventTalking(this, new TalkingArgs(local.Text + "\n" + descr.Text.Replace("℃", "ど")));
                return true;
            }
            return false;
        }
    }
}
