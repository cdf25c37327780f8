/*
 * Main board: its arrow keys, N key and buttons open or toggle the other weather boards, and each
 * such action redraws two randomly chosen icons from a sprite sheet. Board_KeyDown lights the
 * matching button and calls the same handler a mouse click would, so keyboard and mouse share one
 * path. The sheet must be loaded in the constructor before the first SetWeather call, because
 * SetWeather crops from it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Runtime.Serialization.Json;
using ControlLibrary;
using System.Media;
using Microsoft.Web.WebView2.Core;

namespace WeatherBoard
{
	/// <summary>
	/// WinBoards_xaml の相互作用ロジック
	/// </summary>
	public partial class WinBoards : BoardControl
	{

		public event EventHandler EventShortcut;

		public WinBoards ()
		{
			InitializeComponent();

			InitParam(BoardType._Main);

			SetPosition(offset, rotation, scale);

			_BmpIcons = new BitmapImage(new Uri("pack://application:,,,/Resources/Weather.png"));
			SetWeather();
		}

		public string Tip
		{
			set
			{
				LayoutRoot.ToolTip = value;
			}
		}

		/// <summary>
		/// Up, Right, Left, Down and N each light their button with on() and then run that button's
		/// click handler; setting Handled stops the key from routing further, and other keys are
		/// left unhandled.
		/// </summary>
		public override void Board_KeyDown(KeyEventArgs e)
		{
			switch (e.Key)
			{
			case Key.Up:
				top.on();
				_1Days_Click(this, new RoutedEventArgs());
				e.Handled = true;
				break;
			case Key.Right:
				right.on();
				_3Days_Click(this, new RoutedEventArgs());
				e.Handled = true;
				break;
			case Key.Left:
				left.on();
				_7Days_Click(this, new RoutedEventArgs());
				e.Handled = true;
				break;
			case Key.Down:
				down.on();
				_6Hour_Click(this, new RoutedEventArgs());
				e.Handled = true;
				break;
			case Key.N:
				guide.on();
				_Guide_Click(this, new RoutedEventArgs());
				e.Handled = true;
				break;
			}
		}

		private const int ImageCount = 9;
		private const int ImageSize = 48;
		private BitmapImage _BmpIcons;

		/// <summary>
		/// Picks two different icon indices in 0..8 and crops each from the top row of the sheet;
		/// if both draws match, the second moves one step on and wraps, e.g. 8 and 8 become 8 and
		/// 0. Index 3 crops the 48-pixel square starting at x 144.
		/// </summary>
		private void SetWeather()
		{
			Random rnd = new Random(Environment.TickCount);

			int X0 = rnd.Next(0, ImageCount);
			int X1 = rnd.Next(0, ImageCount);
			if (X0 == X1) X1 = (X1 + 1) % ImageCount;

			weather.DataContext = new
			{
				image0 = new CroppedBitmap(_BmpIcons, new Int32Rect(X0 * ImageSize, 0, ImageSize, ImageSize)),
				image1 = new CroppedBitmap(_BmpIcons, new Int32Rect(X1 * ImageSize, 0, ImageSize, ImageSize))
			};
		}
		/// <summary>
		/// The dark flag is not read here; both brushes come from the current xWakuColor and
		/// xBackColor values.
		/// </summary>
		public override void SetColor(bool dark)
		{
			frame.BorderBrush = new SolidColorBrush(xWakuColor);
			frame.Background = new SolidColorBrush(xBackColor);
		}

		public override void FrameColor(Brush brus)
		{
			frame.BorderBrush = brus;
		}

		private void ClickEvent(BoardType type,int index = 0)
		{
			BoardDispEvent(new DispEventArgs(type, true, index), true);
			SetWeather();
		}

		private void _Setup_Click(object sender, RoutedEventArgs e)
		{
			// The equality checks match a single modifier only, so a combination such as
			// Control+Shift falls through and opens setup normally.
			if (Keyboard.Modifiers == ModifierKeys.Alt || Keyboard.Modifiers == ModifierKeys.Shift || Keyboard.Modifiers == ModifierKeys.Control)
			{
				EventShortcut?.Invoke(this, EventArgs.Empty);
				return;
			}
			ClickEvent(BoardType._Setup);
		}
		private void _1Days_Click(object sender, RoutedEventArgs e)
		{
			var mw = Application.Current.MainWindow as MainWindow;
			// Passes the opposite of what dispCheck reports for the one-day board, so each click
			// flips the group's visibility.
			mw.OneDaysGroup(!mw.dispCheck(BoardType._1Days));
			SetWeather();
		}
		private void _3Days_Click(object sender, RoutedEventArgs e)
		{
			ClickEvent(BoardType._3Days);
		}
		private void _7Days_Click(object sender, RoutedEventArgs e)
		{
			ClickEvent(BoardType._7Days);
		}
		private void _6Hour_Click(object sender, RoutedEventArgs e)
		{
			var mw = Application.Current.MainWindow as MainWindow;
			mw.SixHourGroup(!mw.dispCheck(BoardType._6Hour));
			SetWeather();
		}
		private void _Guide_Click(object sender, RoutedEventArgs e)
		{
			ClickEvent(BoardType._Guide);
		}

		private void MinimButton_Click(object sender, RoutedEventArgs e)
		{
			var mw = Application.Current.MainWindow as MainWindow;
			mw.WindowState = WindowState.Minimized;
		}
		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			CloseEvent();
		}
	}
}
