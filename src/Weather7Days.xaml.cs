/*
 * Shows the weekly forecast: area, publish time, averages, and seven day columns filled from vDay8
 * entries 1 to 7, dated one to seven days after Day3Data.today. Each column gets an icon, weather
 * text, temperatures through GetTemper, precipitation, reliability and a spoken summary stored in
 * _descri. Clicking a day header raises EventDisp to request a single-day board for that day
 * number at the click's screen position. Clicking an icon raises EventImage with that column's
 * summary after the same character replacements Weather6Hour uses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ControlLibrary;

namespace WeatherBoard
{
	public partial class Weather7Days : UserControl
	{
		/// <summary>
		/// One summary per column, index 0 for day1 through 6 for day7. Entries stay null until
		/// SetData runs, and the image handler checks for that.
		/// </summary>
		private string[] _descri = new string[7];

		public Weather7Days()
		{
			InitializeComponent();

			// Day headers are always clickable, whatever App.Voice is.
			day1.Cursor = day2.Cursor = day3.Cursor = day4.Cursor = day5.Cursor = day6.Cursor = day7.Cursor = Cursors.Hand;
			day1.ToolTip = day2.ToolTip = day3.ToolTip = day4.ToolTip = day5.ToolTip = day6.ToolTip = day7.ToolTip = "単体で表示する";

			SetVoice();
		}

		public void SetVoice()
		{
			if( App.Voice ) {
				img1.Cursor = img2.Cursor = img3.Cursor = img4.Cursor = img5.Cursor = img6.Cursor = img7.Cursor = Cursors.Hand;
				img1.ToolTip = img2.ToolTip = img3.ToolTip = img4.ToolTip = img5.ToolTip = img6.ToolTip = img7.ToolTip = "読み上げ";
			} else {
				img1.Cursor = img2.Cursor = img3.Cursor = img4.Cursor = img5.Cursor = img6.Cursor = img7.Cursor = Cursors.Arrow;
				img1.ToolTip = img2.ToolTip = img3.ToolTip = img4.ToolTip = img5.ToolTip = img6.ToolTip = img7.ToolTip = null;
			}
		}

		/// <summary>
		/// vDay8 needs at least eight entries. Entry k goes to column k, dated today plus k; for
		/// example, if today is the 3rd, day1 is the 4th and day7 is the 10th.
		/// </summary>
		public void SetData( WeatherData data )
		{
			title.Text = "週間の天気";
			local.Text = data.AreaName + "の天気";
			dtime.Text = string.Format( "{0:yyyy年M月d日 H時mm分} 発表", data.PublicTime );
			avRain.Text = data.RAverage;
			avMin.Text = data.TAverage.min;
			avMax.Text = data.TAverage.max;

			WEEKDATA ddata;
			DateTime date = data.Day3Data.today;
			// Entry 0 is skipped, and the date is advanced before the first column uses it.
			ddata = data.WeekData.vDay8[1];
			date = date.AddDays( 1 );
			Common.Day( day1, "", date );
			Common.SetImage( img1, data.GetImageURL( ddata.weCode ) );
			weather1.Text = ddata.weathers;
			// Only the first column is filled from GetTemper index 0 alone; columns two to seven
			// also fill the underscore-suffixed blocks from index 1.
			hideg1.Text = data.GetTemper( ddata.temperatur.max, 0 );
			lodeg1.Text = data.GetTemper( ddata.temperatur.min, 0 );
			rain1.Text = ddata.pops;
			trust1.Text = ddata.reliability;
			_descri[0] = data.TalkingData( ddata, date );

			// Columns two to six repeat this pattern, each advancing the date by one day.
			ddata = data.WeekData.vDay8[2];
			date = date.AddDays( 1 );
			Common.Day( day2, "", date );
			Common.SetImage( img2, data.GetImageURL( ddata.weCode ) );
			weather2.Text = ddata.weathers;
			hideg2.Text = data.GetTemper( ddata.temperatur.max, 0 );
			hideg2_.Text = data.GetTemper( ddata.temperatur.max, 1 );
			lodeg2.Text = data.GetTemper( ddata.temperatur.min, 0 );
			lodeg2_.Text = data.GetTemper( ddata.temperatur.min, 1 );
			rain2.Text = ddata.pops;
			trust2.Text = ddata.reliability;
			_descri[1] = data.TalkingData( ddata, date );

			ddata = data.WeekData.vDay8[3];
			date = date.AddDays( 1 );
			Common.Day( day3, "", date );
			Common.SetImage( img3, data.GetImageURL( ddata.weCode ) );
			weather3.Text = ddata.weathers;
			hideg3.Text = data.GetTemper( ddata.temperatur.max, 0 );
			hideg3_.Text = data.GetTemper( ddata.temperatur.max, 1 );
			lodeg3.Text = data.GetTemper( ddata.temperatur.min, 0 );
			lodeg3_.Text = data.GetTemper( ddata.temperatur.min, 1 );
			rain3.Text = ddata.pops;
			trust3.Text = ddata.reliability;
			_descri[2] = data.TalkingData( ddata, date );

			ddata = data.WeekData.vDay8[4];
			date = date.AddDays( 1 );
			Common.Day( day4, "", date );
			Common.SetImage( img4, data.GetImageURL( ddata.weCode ) );
			weather4.Text = ddata.weathers;
			hideg4.Text = data.GetTemper( ddata.temperatur.max, 0 );
			hideg4_.Text = data.GetTemper( ddata.temperatur.max, 1 );
			lodeg4.Text = data.GetTemper( ddata.temperatur.min, 0 );
			lodeg4_.Text = data.GetTemper( ddata.temperatur.min, 1 );
			rain4.Text = ddata.pops;
			trust4.Text = ddata.reliability;
			_descri[3] = data.TalkingData( ddata, date );

			ddata = data.WeekData.vDay8[5];
			date = date.AddDays( 1 );
			Common.Day( day5, "", date );
			Common.SetImage( img5, data.GetImageURL( ddata.weCode ) );
			weather5.Text = ddata.weathers;
			hideg5.Text = data.GetTemper( ddata.temperatur.max, 0 );
			hideg5_.Text = data.GetTemper( ddata.temperatur.max, 1 );
			lodeg5.Text = data.GetTemper( ddata.temperatur.min, 0 );
			lodeg5_.Text = data.GetTemper( ddata.temperatur.min, 1 );
			rain5.Text = ddata.pops;
			trust5.Text = ddata.reliability;
			_descri[4] = data.TalkingData( ddata, date );

			ddata = data.WeekData.vDay8[6];
			date = date.AddDays( 1 );
			Common.Day( day6, "", date );
			Common.SetImage( img6, data.GetImageURL( ddata.weCode ) );
			weather6.Text = ddata.weathers;
			hideg6.Text = data.GetTemper( ddata.temperatur.max, 0 );
			hideg6_.Text = data.GetTemper( ddata.temperatur.max, 1 );
			lodeg6.Text = data.GetTemper( ddata.temperatur.min, 0 );
			lodeg6_.Text = data.GetTemper( ddata.temperatur.min, 1 );
			rain6.Text = ddata.pops;
			trust6.Text = ddata.reliability;
			_descri[5] = data.TalkingData( ddata, date );

			ddata = data.WeekData.vDay8[7];
			date = date.AddDays( 1 );
			// An empty date marks the last column as absent. Day, weather and rain show
			// App.NO_VALUE, and the summary is cleared so clicking its icon speaks nothing. The
			// icon, temperature and reliability fields are not touched in this branch.
			if( "" == ddata.date ) {
				day7.Text = weather7.Text = rain7.Text = App.NO_VALUE;
				_descri[6] = "";
			} else {
				Common.Day( day7, "", date );
				Common.SetImage( img7, data.GetImageURL( ddata.weCode ) );
				weather7.Text = ddata.weathers;
				hideg7.Text = data.GetTemper( ddata.temperatur.max, 0 );
				hideg7_.Text = data.GetTemper( ddata.temperatur.max, 1 );
				lodeg7.Text = data.GetTemper( ddata.temperatur.min, 0 );
				lodeg7_.Text = data.GetTemper( ddata.temperatur.min, 1 );
				rain7.Text = ddata.pops;
				trust7.Text = ddata.reliability;
				_descri[6] = data.TalkingData( ddata, date );
			}

		}

		/// <summary>
		/// Same scheme as Weather6Hour, with an extra ComBColor that also turns transparent when
		/// trans is true.
		/// </summary>
		public void SetBackground( bool trans )
		{
			LayoutRoot.DataContext = new {
				TextColor = new System.Windows.Media.SolidColorBrush( BoardControl.xTextColor ),
				LineColor = trans ? System.Windows.Media.Brushes.Transparent : new System.Windows.Media.SolidColorBrush( BoardControl.xLineColor ),
				RowBColor = trans ? System.Windows.Media.Brushes.Transparent : new System.Windows.Media.SolidColorBrush( BoardControl.xRowBColor ),
				ComBColor = trans ? System.Windows.Media.Brushes.Transparent : new System.Windows.Media.SolidColorBrush( BoardControl.xComBColor ),
				MaxTColor = new System.Windows.Media.SolidColorBrush( BoardControl.xMaxTColor ),
				MinTColor = new System.Windows.Media.SolidColorBrush( BoardControl.xMinTColor ),
			};
		}

		#region イベント

		public event EventDispHandler EventDisp;
		public event EventTalkingHandler EventImage;

		private void title_MouseDown( object sender, MouseButtonEventArgs e )
		{
			TextBlock day = sender as TextBlock;
			if( null == day )
				return;

			// The click point relative to LayoutRoot is converted to screen coordinates and passed
			// in the event arguments.
			Point pos = this.PointToScreen( e.GetPosition( LayoutRoot ) );
			// The header name maps to a 1-based day number. An unmatched name leaves -1, and no
			// event is raised.
			int n = -1;
			if( "day1" == day.Name ) n = 1;
			if( "day2" == day.Name ) n = 2;
			if( "day3" == day.Name ) n = 3;
			if( "day4" == day.Name ) n = 4;
			if( "day5" == day.Name ) n = 5;
			if( "day6" == day.Name ) n = 6;
			if( "day7" == day.Name ) n = 7;

			if( null != EventDisp && 0 <= n ) {
				EventDisp.Invoke( this, new DispEventArgs( BoardType._1Days, true, n, (int)pos.X, (int)pos.Y, AnimationType.Auto ) );
			}
		}

		private void image_MouseDown( object sender, MouseButtonEventArgs e )
		{
			Image image = sender as Image;
			if( null == image )
				return;

			// The icon name maps to a 0-based _descri index, so img3 gives 2. Null or empty
			// summaries are skipped, for example day7 when its date was missing.
			int n = -1;
			if( "img1" == image.Name ) n = 0;
			if( "img2" == image.Name ) n = 1;
			if( "img3" == image.Name ) n = 2;
			if( "img4" == image.Name ) n = 3;
			if( "img5" == image.Name ) n = 4;
			if( "img6" == image.Name ) n = 5;
			if( "img7" == image.Name ) n = 6;

			if( null != EventImage && 0 <= n && null != _descri[n] && 0 < _descri[n].Length ) {
				EventImage.Invoke( this, new TalkingArgs( _descri[n]
							.Replace( "℃", "ど" )
							.Replace( "後", "のち" ) ) );
			}
		}


		#endregion
	}
}
