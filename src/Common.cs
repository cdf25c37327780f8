/*
 * Holds two static WPF helpers. SetImage maps the file name at the end of a URL to a PNG packed in
 * the application's Resources folder. Day rebuilds a TextBlock as a prefix plus a day-and-weekday
 * label, colouring the weekday red for holidays and Sundays and blue for Saturdays. It blocks the
 * calling thread while an asynchronous holiday lookup finishes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WeatherTrend;

namespace WeatherBoard
{
	/// <summary>
	/// 共用ルーチン定義
	/// </summary>
	public class Common
	{
		/// <summary>
		/// 画像リソースをセットする
		/// </summary>
		/// <param name="img">対象となる画像</param>
		/// <param name="url">対象となるURL</param>
		public static void SetImage( Image img, string url )
		{
			// Only the text after the last slash is used, cut at its first dot; for example
			// "icons/sun.day.svg" gives "sun", which loads Resources/sun.png.
			int n = url.LastIndexOf( "/" );
			// A URL with no slash, or a file name with no dot, leaves the image unchanged.
			if ( n < 0 )
			{
				return;
			}
			string fname = url.Substring( n + 1 );
			n = fname.IndexOf( "." );
			if ( n < 0 )
			{
				return;
			}
			// Any exception from building the URI or loading the bitmap is swallowed before Source
			// is assigned, so the image keeps its previous source.
			try
			{
				img.Source = new BitmapImage( new Uri( "pack://application:,,,/Resources/" + fname.Substring(0,n) + ".png" ) );
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// 対象TextBlockをクリアして指定した日付の色を変えて表示
		/// </summary>
		/// <param name="block">対象となるブロック</param>
		/// <param name="str">日付の前に表示する文字列</param>
		/// <param name="dt">表示する日付</param>
		public static void Day( TextBlock block, string str, DateTime dt )
		{
			block.Inlines.Clear();

            bool xRed = false;
            // The lookup runs on a pool thread and Wait blocks until it completes, so the caller
            // gets a finished result without resuming on the thread it is blocking; a failure
            // inside isHoliday surfaces from Wait.
            Task.Run( async () => { xRed = await Anniversary.isHoliday( dt ); } ).Wait();

            DayOfWeek n = dt.DayOfWeek;
			// Holidays and Sundays share red; Saturdays alone get blue.
			if ( xRed || DayOfWeek.Sunday == n || DayOfWeek.Saturday == n )
			{
				// "d日(" writes the day of the month without a leading zero, so the 3rd gives str +
				// "3日(", and the weekday follows in its own coloured run.
				block.Inlines.Add( new Run( string.Format("{0}{1:d日(}", str, dt ) ) );
				// A holiday that falls on a Saturday is shown red, because xRed is tested before
				// the Saturday case.
				if ( xRed || DayOfWeek.Sunday == n )
				{
					block.Inlines.Add( new Run( string.Format("{0:ddd}", dt ) ) { Foreground = Brushes.Red } );
				}
				else
				{
					block.Inlines.Add( new Run( string.Format( "{0:ddd}", dt ) ) { Foreground = Brushes.Blue } );
				}
				block.Inlines.Add( new Run( ")" ) );
			}
			else
			{
				// On ordinary weekdays the whole label is one run in the default foreground, with
				// "ddd" giving the current culture's abbreviated weekday name.
				block.Inlines.Add( new Run( string.Format( "{0}{1:d日(ddd)}", str, dt ) ) );
			}
		}
	}
}
