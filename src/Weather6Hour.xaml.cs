/*
 * Shows one day's forecast from a WeatherData: a dated header, weather icon, forecast text, high
 * and low temperatures, four six-hour precipitation probabilities, wind and waves. SetData fills
 * the text blocks first. It then builds a spoken summary from the values it just put in them and
 * keeps that summary in _descri. Clicking the icon raises EventImage with the summary after two
 * character-to-reading replacements, and clicking the title raises EventTitle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ControlLibrary;

namespace WeatherBoard
{
	public partial class Weather6Hour : UserControl
	{
		/// <summary>
		/// Day slot from the last SetData call.
		/// </summary>
		private int _index;
		/// <summary>
		/// Starts empty, so clicking the icon does nothing until SetData has built a summary.
		/// </summary>
		private string _descri = "";

		public Weather6Hour()
		{
			InitializeComponent();
			SetVoice();
		}

		/// <summary>
		/// Only changes the icon's cursor and tooltip; the click handler does not check App.Voice.
		/// </summary>
		public void SetVoice()
		{
			if( App.Voice ) {
				image.Cursor = Cursors.Hand;
				image.ToolTip = "読み上げ";
			} else {
				image.Cursor = Cursors.Arrow;
				image.ToolTip = null;
			}
		}

		/// <summary>
		/// When disp is false, the location and publish-time lines are blanked but everything else
		/// is still filled. i picks the vDay3 entry and also the header date: 0 gives today, and
		/// any other value is dated one day after today.
		/// </summary>
		public void SetData( WeatherData data, int i, bool disp = true )
		{
			_index = i;
			local.Text = disp ? data.LocalName + "の天気" : "";
			dtime.Text = disp ? string.Format( "{0:yyyy年M月d日 H時mm分} 発表", data.PublicTime ) : "";

			DateTime date = data.Day3Data.today;
			if( 0 == i ) {
				Common.Day( title, string.Format( "{0}の天気 - {1:M月}", App.ToDay, date ), date );
			} else {
				date = date.AddDays( 1 );
				Common.Day( title, string.Format( "明日の天気 - {0:M月}", date ), date );
			}
			// vPops needs at least four entries, one for each six-hour period of the day.
			DAY3DATA ddata = data.Day3Data.vDay3[i];
			Common.SetImage( image, data.GetImageURL( ddata.weCode ) );
			forecast.Text = ddata.weathers;
			hideg.Text = ddata.temps.max;
			lodeg.Text = ddata.temps.min;
			rain1.Text = ddata.vPops[0];
			rain2.Text = ddata.vPops[1];
			rain3.Text = ddata.vPops[2];
			rain4.Text = ddata.vPops[3];
			wind.Text = ddata.winds;
			wave.Text = ddata.waves;

			// TalkingData reads the text blocks back, so it has to run after they are filled
			// above.
			_descri = TalkingData( data, date );
		}

		/// <summary>
		/// A part is left out when its text block holds "-" (for waves, when it is empty). For
		/// example, rain1 "-" with the others "10", "20", "30" gives only three probability
		/// sentences. The temperatures go through MinTemper and MaxTemper, and the App.MINTEMP and
		/// App.MAXTEMP markers are replaced with spoken lead-ins.
		/// </summary>
		private string TalkingData( WeatherData data, DateTime date )
		{
			string minTemp = "-" != lodeg.Text ? data.MinTemper( lodeg.Text ).Replace( App.MINTEMP, "朝の最低気温は、" ) : "";
			string maxTemp = "-" != hideg.Text ? data.MaxTemper( hideg.Text ).Replace( App.MAXTEMP, "日中の最高気温は、" ) : "";
			string waves = "" != wave.Text ? "\n波は、" + wave.Text : "";
			string rain = "";
			if( "-" != rain1.Text ) {
				rain += "0時から6時の降水確率は、" + rain1.Text + App.PERCENT + "\n";
			}
			if( "-" != rain2.Text ) {
				rain += "6時から12時の降水確率は、" + rain2.Text + App.PERCENT + "\n";
			}
			if( "-" != rain3.Text ) {
				rain += "12時から18時の降水確率は、" + rain3.Text + App.PERCENT + "\n";
			}
			if( "-" != rain4.Text ) {
				rain += "18時から24時の降水確率は、" + rain4.Text + App.PERCENT + "\n";
			}
			// Order: location, date and forecast, probabilities, wind, waves, low, then high with
			// the closing phrase.
			return string.Format( "{0}の天気\n{1:M月d日dddd}は、{2}\n", data.LocalName, date, forecast.Text ) + rain + wind.Text + waves + "\n" + minTemp + "\n" + maxTemp + "でしょう。";
		}

		public void SetToolTip( string msg )
		{
			title.ToolTip = msg;
			title.Cursor = Cursors.Hand;
		}

		/// <summary>
		/// A new anonymous object is built on each call, so bindings under LayoutRoot pick up the
		/// current BoardControl colors. trans clears only the line and row backgrounds.
		/// </summary>
		public void SetBackground( bool trans )
		{
			LayoutRoot.DataContext = new {
				TextColor = new System.Windows.Media.SolidColorBrush( BoardControl.xTextColor ),
				LineColor = trans ? System.Windows.Media.Brushes.Transparent : new System.Windows.Media.SolidColorBrush( BoardControl.xLineColor ),
				RowBColor = trans ? System.Windows.Media.Brushes.Transparent : new System.Windows.Media.SolidColorBrush( BoardControl.xRowBColor ),
				MaxTColor = new System.Windows.Media.SolidColorBrush( BoardControl.xMaxTColor ),
				MinTColor = new System.Windows.Media.SolidColorBrush( BoardControl.xMinTColor ),
			};
		}

		#region イベント

		public event EventHandler EventTitle;
		public event EventTalkingHandler EventImage;

		private void title_MouseDown( object sender, MouseButtonEventArgs e )
		{
			if( null != EventTitle )
				EventTitle.Invoke( this, new EventArgs() );
		}

		/// <summary>
		/// Ignores senders that are not an Image. Does nothing without a subscriber or a summary.
		/// </summary>
		private void image_MouseDown( object sender, MouseButtonEventArgs e )
		{
			Image image = sender as Image;
			if( null == image )
				return;

			if( null != EventImage && 0 < _descri.Length ) {
				EventImage.Invoke( this, new TalkingArgs( _descri
							.Replace( "℃", "ど" )
							.Replace( "後", "のち" ) ) );
			}
		}
		#endregion

	}
}
