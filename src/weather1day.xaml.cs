/*
 * Shows one day of the weekly forecast: the date, icon, forecast text and high temperature of the
 * entry picked by index, in colours from BoardControl's shared palette. The spoken description is
 * kept in the control's ToolTip, and clicking the icon hands it to EventTalking through Speeking.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ctrl = ControlLibrary;

/// @file weather1day.xaml.cs
/// @brief 天気情報（1日）の処理
/// @date 2017/12/6 

namespace WeatherBoard
{
    /// <summary>
    /// Weather1Day.xaml の相互作用ロジック
    /// </summary>
    public partial class Weather1Day : UserControl
    {
        public event Ctrl.EventTalkingHandler EventTalking;

        public Weather1Day()
        {
            InitializeComponent();
            SetVoice();
        }

        /// <summary>
        /// Only cursor and tooltip follow App.Voice; clicks on the icon call Speeking either way.
        /// </summary>
        public void SetVoice()
        {
            if (App.Voice)
            {
                img1.Cursor = Cursors.Hand;
                img1.ToolTip = "読み上げ";
            }
            else
            {
                img1.Cursor = Cursors.Arrow;
                img1.ToolTip = null;
            }
        }

        public void SetData(WeatherData data, int i)
        {
            var week = data.WeekData.vDay8[i];
            // An entry with an empty date fills the text fields with "---" and leaves the icon and
            // ToolTip unchanged.
            if ("" == week.date)
            {
                day1.Text = forecast1.Text = hideg1.Text = "---";
                return;
            }

            // Entry i belongs to the day i days after today, so i = 2 gives the day after
            // tomorrow.
            System.DateTime day = data.Day3Data.today.AddDays(i);

            Common.Day(day1, string.Format("{0:M月}", day), day);
            Common.SetImage(img1, data.GetImageURL(week.weCode));
            forecast1.Text = week.weathers;
            hideg1.Text = data.MaxTemper(week.temperatur.max);
            ToolTip = data.TalkingData(week, day);
        }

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

        private void image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Speeking();
        }

        public bool Speeking()
        {
            string speak = ToolTip as string;
            if (null != EventTalking && null != speak && 0 < speak.Length)
            {
                // The degree sign and 後 are rewritten to their spoken readings before the text is
                // sent.
                EventTalking(this, new Ctrl.TalkingArgs( speak.Replace("℃", "ど").Replace("後", "のち")));
                return true;
            }
            return false;
        }
    }
}
