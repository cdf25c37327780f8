/*
 * Shows today, tomorrow and the day after from the first three weekly entries, each with date,
 * icon, forecast and high and low temperatures. SetData also stores a spoken description per day
 * in _descri. Clicking a day title raises EventDisp, asking for a single-day board of that day at
 * the click's screen point. Clicking an icon speaks that day's description through EventTalking.
 * Colours come from BoardControl's shared palette.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ctrl = ControlLibrary;

/// @file weather3days.xaml.cs
/// @brief 天気情報（3日）の処理
/// @date 2017/12/6 

namespace WeatherBoard
{
    /// <summary>
    /// Weather3Days.xaml の相互作用ロジック
    /// </summary>
    public partial class Weather3Days : UserControl
    {
        public event EventDispHandler EventDisp;
        public event ControlLibrary.EventTalkingHandler EventTalking;
        /// <summary>
        /// Indexed 0 to 2 like day1 to day3 and img1 to img3; entries stay null until SetData runs,
        /// and Speeking rejects null.
        /// </summary>
        private string[] _descri = new string[3];

        public Weather3Days()
        {
            InitializeComponent();
            // Day titles are always clickable, unlike the icons, whose cursor follows App.Voice.
            day1.Cursor = day2.Cursor = day3.Cursor = Cursors.Hand;
            day1.ToolTip = day2.ToolTip = day3.ToolTip = "単体で表示する";
            SetVoice();
        }

        public void SetVoice()
        {
            if (App.Voice)
            {
                img1.Cursor = img2.Cursor = img3.Cursor = Cursors.Hand;
                img1.ToolTip = img2.ToolTip = img3.ToolTip = "読み上げ";
            }
            else
            {
                img1.Cursor = img2.Cursor = img3.Cursor = Cursors.Arrow;
                img1.ToolTip = img2.ToolTip = img3.ToolTip = null;
            }
        }

        public void SetData(WeatherData data)
        {
            local.Text = $"{data.AreaName}の天気";
            // Publication time in hours and minutes, e.g. 6:05 shows as 6時05分 発表.
            dtime.Text = string.Format("{0:H時mm分} 発表", data.PublicTime);

            System.DateTime day = data.Day3Data.today;

            // Each block reads the next entry of vDay8 and advances the date by one day, so
            // labels, icons and spoken text stay in step.
            var week = data.WeekData.vDay8[0];
            Common.Day(day1, App.ToDay + " ", day);
            Common.SetImage(img1, data.GetImageURL(week.weCode));
            forecast1.Text = week.weathers;
            hideg1.Text = data.MaxTemper(week.temperatur.max);
            lodeg1.Text = data.MinTemper(week.temperatur.min);
           _descri[0] = data.TalkingData(week, day);

            week = data.WeekData.vDay8[1];
            day = day.AddDays(1);

            Common.Day(day2, "明日 ", day);
            Common.SetImage(img2, data.GetImageURL(week.weCode));
            forecast2.Text = week.weathers;
            hideg2.Text = data.MaxTemper(week.temperatur.max);
            lodeg2.Text = data.MinTemper(week.temperatur.min);
            _descri[1] = data.TalkingData(week, day);

            week = data.WeekData.vDay8[2];
            day = day.AddDays(1);

            Common.Day(day3, "明後日 ", day);
            Common.SetImage(img3, data.GetImageURL(week.weCode));
            forecast3.Text = week.weathers;
            hideg3.Text = data.MaxTemper(week.temperatur.max);
            lodeg3.Text = data.MinTemper(week.temperatur.min);
            _descri[2] = data.TalkingData(week, day);
       }

        /// <summary>
        /// Transparent mode clears the line and row backgrounds, while text and temperature colours
        /// stay.
        /// </summary>
        public void SetBackground(bool trans)
        {
            LayoutRoot.DataContext = new
            {
                Line = new SolidColorBrush(BoardControl.xTextColor),
                Back = trans ? Brushes.Transparent : new SolidColorBrush(BoardControl.xLineColor),
                RowB = trans ? Brushes.Transparent : new SolidColorBrush(BoardControl.xRowBColor),
                MaxT = new SolidColorBrush(BoardControl.xMaxTColor),
                MinT = new SolidColorBrush(BoardControl.xMinTColor),
            };
        }

        /// <summary>
        /// Maps the title name to a day index; any other name leaves -1 and no event is raised.
        /// </summary>
        private void title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var title = sender as TextBlock;
            if (null == title)
            {
                return;
            }

            // The click point is converted to screen coordinates and passed with the request,
            // truncated to int.
            var pos = this.PointToScreen(e.GetPosition(LayoutRoot));
            int i = -1;
            if ("day1" == title.Name)
            {
                i = 0;
            }
            if ("day2" == title.Name)
            {
                i = 1;
            }
            if ("day3" == title.Name)
            {
                i = 2;
            }

            if (null != EventDisp && 0 <= i)
            {
                // Requests the single-day board for that index with an Auto animation.
                EventDisp(this, new DispEventArgs(BoardType._1Days, true, i, (int)pos.X, (int)pos.Y, AnimationType.Auto));
            }
        }

        private void image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var image = sender as Image;
            if (null == image)
            {
                return;
            }

            // An unmatched name keeps -1, which Speeking rejects.
            int i = -1;
            if ("img1" == image.Name)
            {
                i = 0;
            }
            if ("img2" == image.Name)
            {
                i = 1;
            }
            if ("img3" == image.Name)
            {
                i = 2;
            }
            Speeking(i);
        }

        /// <summary>
        /// Returns false when no handler is attached, when the index is not a day (0 to 2), or when
        /// the text is empty.
        /// </summary>
        public bool Speeking(int no)
        {
            if (null != EventTalking && 0 <= no && no < _descri.Length && _descri[no] != null && 0 < _descri[no].Length)
            {
                // Replaces the degree sign and 後 with their spoken readings, as the single-day
                // panel does.
                EventTalking(this, new Ctrl.TalkingArgs(_descri[no].Replace("℃", "ど").Replace("後", "のち")));
                return true;
            }
            return false;
        }
    }
}
