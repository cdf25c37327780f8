/*
 * Color settings board: each combo box picks one theme color, and clicking its label opens a color
 * picker for that combo. The background combo lists the shared App.ColorList, and the others list
 * a copy without the entry named Transparent. When a color that neither list has arrives, setColor
 * adds it to both lists and rebinds every combo so all of them offer it. Actual choices go through
 * ChangeColor, which writes the matching color property and refreshes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ControlLibrary;

namespace WeatherBoard
{
	/// <summary>
	/// WinColor.xaml の相互作用ロジック
	/// </summary>
	public partial class WinColor : BoardControl
	{
		/// <summary>
		/// A separate list, so removing Transparent in the constructor leaves App.ColorList intact;
		/// setColor adds new colors to both lists.
		/// </summary>
		private List<ColorData> _colorList = new List<ColorData>(App.ColorList);
		private ColorPickDlg _colorPick;
		/// <summary>
		/// False while combos are rebound in code, which makes comboBox_SelectionChanged ignore the
		/// selection changes that the rebinding causes.
		/// </summary>
		private bool _selectChange = true;

		public WinColor()
		{
			InitializeComponent();

			Type = BoardType._Color;
			Opacity = 0;
			Visibility = Visibility.Hidden;

			SetPosition(offset, rotation, scale);

			chkDark.IsChecked = App.DarkMode;
			SetColor(App.DarkMode);

			_colorList.RemoveAll(x => "Transparent" == x.Name);
		}

		public override void SetColor(bool dark)
		{
			frame.BorderBrush = new SolidColorBrush(xWakuColor);
			frame.Background = new SolidColorBrush(xBackColor);

			LayoutRoot.DataContext = new
			{
				foreColor = new SolidColorBrush(xTextColor),
				lineColor = new SolidColorBrush(xLineColor)
			};
			ChangeEnable(dark);
		}
		public override void FrameColor(Brush brus)
		{
			frame.BorderBrush = brus;
		}

		/// <summary>
		/// Only the background combo passes transparent as true, so only that combo can show the
		/// Transparent entry.
		/// </summary>
		private void setColor(ComboBox cmb, Color col, bool transparent = false)
		{
			if(transparent)
			{
				setColor(cmb, col, App.ColorList);
			}
			else
			{
				setColor(cmb, col, _colorList);
			}
		}

		private void setColor(ComboBox cmb, Color col, List<ColorData> colors)
		{
			_selectChange = false;
			cmb.ItemsSource = colors;
			cmb.SelectedItem = colors.Find(s => s.Code == col);
			if (cmb.SelectedItem != null)
			{
				_selectChange = true;
				return;
			}
			// A color with no match is appended with an empty name; clearing and reassigning the
			// source makes the combo rebuild its items from the changed list, and FindLast then
			// selects the entry just added.
			colors.Add(new ColorData(col, ""));
			cmb.ItemsSource = null;
			cmb.ItemsSource = colors;
			cmb.SelectedItem = colors.FindLast(s => s.Code == col);

			// The list not passed in gets its own copy of the entry, so both lists keep the new
			// color.
			if (_colorList != colors) _colorList.Add(new ColorData(col, ""));
			if (App.ColorList != colors) App.ColorList.Add(new ColorData(col, ""));

			// Every other combo is rebound so it offers the new color too; comboBack alone uses
			// App.ColorList.
			ChangeList(comboText, cmb, _colorList);
			ChangeList(comboBack, cmb, App.ColorList);
			ChangeList(comboLine, cmb, _colorList);
			ChangeList(comboRowB, cmb, _colorList);
			ChangeList(comboComB, cmb, _colorList);
			ChangeList(comboMaxT, cmb, _colorList);
			ChangeList(comboMinT, cmb, _colorList);
			ChangeList(comboWaku, cmb, _colorList);
			ChangeList(comboActv, cmb, _colorList);
			_selectChange = true;
		}

		private void ChangeList(ComboBox cmb1, ComboBox cmb2, List<ColorData> colors)
		{
			// Combos with no selection are skipped; each rebound combo keeps its previous choice
			// by looking its color code up again.
			if (cmb1.SelectedItem == null) return;
			if (cmb1 != cmb2)
			{
				var data = cmb1.SelectedItem as ColorData;

				cmb1.ItemsSource = null;
				cmb1.ItemsSource = colors;
				cmb1.SelectedItem = colors.FindLast(s => s.Code == data.Code);
			}
		}

		private void ColorBox_LoadedText(object sender, RoutedEventArgs e)
		{
			setColor(comboText, Properties.Settings.Default.TextColor);
		}
		private void ColorBox_LoadedBack(object sender, RoutedEventArgs e)
		{
			setColor(comboBack, Properties.Settings.Default.BackColor, true);
		}
		private void ColorBox_LoadedLine(object sender, RoutedEventArgs e)
		{
			setColor(comboLine, Properties.Settings.Default.LineColor);
		}
		private void ColorBox_LoadedRowB(object sender, RoutedEventArgs e)
		{
			setColor(comboRowB, Properties.Settings.Default.RowBColor);
		}
		private void ColorBox_LoadedComB(object sender, RoutedEventArgs e)
		{
			setColor(comboComB, Properties.Settings.Default.ComBColor);
		}
		private void ColorBox_LoadedMaxT(object sender, RoutedEventArgs e)
		{
			setColor(comboMaxT, xMaxTColor);
		}
		private void ColorBox_LoadedMinT(object sender, RoutedEventArgs e)
		{
			setColor(comboMinT, xMinTColor);
		}
		private void ColorBox_LoadedWaku(object sender, RoutedEventArgs e)
		{
			setColor(comboWaku, Properties.Settings.Default.WakuColor);
		}
		private void ColorBox_LoadedActv(object sender, RoutedEventArgs e)
		{
			setColor(comboActv, xActvColor);
		}

		/// <summary>
		/// Maps the combo's name to the color property it edits, then calls the parameterless
		/// ChangeColor; the active color also calls the main window's FrameColor(true).
		/// </summary>
		private void ChangeColor(ComboBox cmb, Color col)
		{
			switch (cmb.Name)
			{
			case "comboText":
				xTextColor = col;
				break;
			case "comboBack":
				xBackColor = col;
				break;
			case "comboLine":
				xLineColor = col;
				break;
			case "comboRowB":
				xRowBColor = col;
				break;
			case "comboComB":
				xComBColor = col;
				break;
			case "comboMaxT":
				xMaxTColor = col;
				break;
			case "comboMinT":
				xMinTColor = col;
				break;
			case "comboWaku":
				xWakuColor = col;
				break;
			case "comboActv":
				xActvColor = col;
				break;
			}

			ChangeColor();
			if ("comboActv" == cmb.Name) (Application.Current.MainWindow as MainWindow).FrameColor(true);
		}

		private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// An open picker is closed when a list entry is chosen, so it never keeps editing a
			// combo whose value just changed.
			if (!_selectChange) return;

			if (_colorPick != null)
			{
				if (_colorPick.IsVisible)
				{
					_colorPick.Close();
				}
			}

			if (!(sender is ComboBox comboBox)) return;

			var colorData = (ColorData)comboBox.SelectedItem;
			if (colorData == null) return;

			ChangeColor(comboBox, colorData.Code);
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		private void ChangeEnable(bool dark)
		{
			// Dark mode disables these five combos, while the max, min, frame and active combos
			// stay enabled.
			comboText.IsEnabled = comboLine.IsEnabled = comboBack.IsEnabled = comboRowB.IsEnabled = comboComB.IsEnabled = !dark;

			ColorTheme.ComboBoxTheme(dark, Properties.Settings.Default.BackColor);
		}

		private void chkDark_Click(object sender, RoutedEventArgs e)
		{
			var mw = Application.Current.MainWindow as MainWindow;
			if (mw == null) return;

			var mode = chkDark.IsChecked.GetValueOrDefault();

			mw.ChangeTheme(mode);
		}

		public void SetCheckBox(bool dark)
		{
			// Setting IsChecked in code does not raise Click, so this updates the box without
			// calling ChangeTheme again.
			chkDark.IsChecked = dark;
		}

		private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var label = (sender as Label);
			if (label == null) return;

			var comboBox = label.Target as ComboBox;
			if (comboBox == null) return;
			if (!comboBox.IsEnabled) return;

			var colorData = comboBox.SelectedItem as ColorData;
			if (colorData == null) return;

			// A picker that is already on screen is retargeted to the clicked combo instead of
			// opening a second one.
			if (_colorPick != null)
			{
				if (_colorPick.IsVisible)
				{
					_colorPick.setData(comboBox, (string)label.Content, colorData.Code);
					return;
				}
			}

			_colorPick = new ColorPickDlg(Window.GetWindow(this));
			_colorPick.setData(comboBox, (string)label.Content, colorData.Code);
			// Closed clears _colorPick, so the next label click builds a fresh dialog.
			_colorPick.Closed += colorPick_Closed;
			_colorPick.EventColorOK += colorPick_EventColorOK;
			_colorPick.Show();
		}

		private void colorPick_EventColorOK(object sender, EventColorPickerArgs e)
		{
			var comboBox = (e.element as ComboBox);
			if (comboBox == null) return;

			// The background combo searches the list that contains Transparent. setColor adds the
			// color if it is new without firing the selection handler, so ChangeColor applies it
			// explicitly afterwards.
			var back = comboBox.Name == "comboBack";

			setColor(comboBox, e.color, back);
			ChangeColor(comboBox, e.color);
		}

		private void colorPick_Closed(object sender, EventArgs e)
		{
			_colorPick = null;
		}
	}
}
