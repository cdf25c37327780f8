/*
 * Board that wraps the _Guide control: data, voice setup, speaking state and background mode are
 * forwarded to it, and its move and talking events are passed on to the board's own listeners. The
 * constructor sizes the board to _Guide after loading the data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ControlLibrary;

namespace WeatherBoard
{
	/// <summary>
	/// WinGuide_xaml の相互作用ロジック
	/// </summary>
	public partial class WinGuide : BoardControl
	{
		public event EventPointHandler EventMove;

		public WinGuide(WeatherData data)
		{
			InitializeComponent();

			InitParam(BoardType._Guide);

			OnSetData(data);

			SetPosition(offset, rotation, scale);
			SetColor(App.DarkMode);

			Width = _Guide.Width;
			Height = _Guide.Height;
		}

		public override void Board_KeyDown(KeyEventArgs e)
		{
			// Left and right light their button and run LocalButton_Click with that button as
			// sender, so Local receives which one was pressed.
			if (Key.Left == e.Key)
			{
				left.on();
				LocalButton_Click(left, new RoutedEventArgs());
				e.Handled = true;
			}
			if (Key.Right == e.Key)
			{
				right.on();
				LocalButton_Click(right, new RoutedEventArgs());
				e.Handled = true;
			}
		}

		public override void OnVoiceSetting()
		{
			_Guide.SetVoice();
		}
		/// <summary>
		/// The number is not used; the answer comes from _Guide alone.
		/// </summary>
		public override bool OnSpeeking(int no)
		{
			return _Guide.Speeking();
		}

		public override void OnSetData(WeatherData data)
		{
			_Guide.SetData(data);
		}

		/// <summary>
		/// The dark flag is not read; colors follow the current transparency setting.
		/// </summary>
		public override void SetColor(bool dark)
		{
			SetBackground(Trans);
		}
		public override void FrameColor(Brush brus)
		{
			// A transparent board keeps its border brush unchanged.
			if (!Trans)
			{
				frame.BorderBrush = brus;
			}
		}
		public override void SetBackground(bool trans)
		{
			SetBackground(frame);

			_Guide.SetBackground(trans);
		}

		private void Guide_EventMove(object sender, PointEventArgs e)
		{
			if (EventMove != null) EventMove(this, e);
		}
		private void Guide_EventTalking(object sender, TalkingArgs e)
		{
			TalkingEvent(e.Text);
		}

		private void LocalButton_Click(object sender, RoutedEventArgs e)
		{
			Local(sender, true);
		}

		private void TransButton_Click(object sender, RoutedEventArgs e)
		{
			Transparent(false);
		}
		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
