/*
 * A pick list that shows either the regions or the places from WeatherData and reports which entry
 * the user chooses. The constructor picks the source by the area flag and preselects the saved
 * code. A user selection raises EventUpdate with the code, the flag and the index. Selections made
 * by code are wrapped in _bSkipEvent so they are not echoed back. _SelectIndex keeps the last
 * selection made by code so that DispOn can restore it when the board is shown again.
 */
using ControlLibrary;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WeatherBoard
{
	/// <summary>
	/// WinLocal.xaml の相互作用ロジック
	/// </summary>
	public partial class WinLocal : BoardControl
	{
		/// <summary>
		/// True when the board lists regions. It is sent with every EventUpdate so a listener knows
		/// which list the code came from.
		/// </summary>
		bool _Area;
		/// <summary>
		/// Set only while the code changes the selection, so that list_SelectionChanged does not
		/// report those changes as user picks.
		/// </summary>
		bool _bSkipEvent = false;
		/// <summary>
		/// Stays -1 until Update or Select stores an index.
		/// </summary>
		int _SelectIndex = -1;

		public event EventUpdateHandler EventUpdate;

		public WinLocal(WeatherData data, bool area)
		{
			InitializeComponent();

			_Area = area;
			Opacity = 0.0;
			Visibility = Visibility.Collapsed;

			if (area) {
				Type = BoardType._Local;
				// Only the region board shows the right button, and only a _Local board responds
				// to the Right key in Board_KeyDown.
				Update(data.RegionCode, Properties.Settings.Default.AreaCode);
				right.Visibility = Visibility.Visible;
			}
			else {
				Type = BoardType._City;
				Update(data.PlaceList, Properties.Settings.Default.LocalCode);
				right.Visibility = Visibility.Collapsed;
			}

			SetPosition(offset, rotation, scale);
			SetColor(App.DarkMode);
		}

		public override void Board_KeyDown(KeyEventArgs e)
		{
			// Focusing the selected container makes Up/Down move from the current selection. When
			// nothing is selected the container is null, and the key is still marked handled.
			if (Key.Up == e.Key || Key.Down == e.Key) {
				var item = _list.ItemContainerGenerator.ContainerFromItem(_list.SelectedItem) as ListBoxItem;
				if (null != item && !item.IsFocused) {
					item.Focus();
				}
				e.Handled = true;
			}

			if (Key.Right == e.Key && BoardType._Local == Type) {
				LocalButton_Click(right, new RoutedEventArgs());
				e.Handled = true;
			}
		}
		public void DispOn()
		{
			// Restores the remembered selection without raising EventUpdate, then activates the
			// board.
			_bSkipEvent = true;
			_list.SelectedIndex = _SelectIndex;
			_list.ScrollIntoView(_list.SelectedItem);
			_bSkipEvent = false;
			Active();
		}


		public void Update(List<REGIONDATA> vRegion, string code)
		{
			_list.Items.Clear();
			// If no entry matches, sel stays 0, so the first entry is selected. If codes repeat,
			// the last match wins: for codes A, B, B and code B, sel becomes 2.
			int sel = 0;
			foreach (var data in vRegion) {
				if (data.code == code) {
					sel = _list.Items.Count;
				}
				_list.Items.Add(new LocalCode { Title = data.region, Code = data.code });
			}

			_SelectIndex = sel;
			_bSkipEvent = true;
			_list.SelectedIndex = _SelectIndex;
			_list.ScrollIntoView(_list.SelectedItem);
			_bSkipEvent = false;
		}
		/// <summary>
		/// Same selection rules as the region overload, but for places.
		/// </summary>
		public void Update(List<PLACECODE> vPlace, string code)
		{
			_list.Items.Clear();
			int sel = 0;
			foreach (var data in vPlace) {
				if (data.code == code) {
					sel = _list.Items.Count;
				}
				_list.Items.Add(new LocalCode { Title = data.place, Code = data.code });
			}

			_SelectIndex = sel;
			_bSkipEvent = true;
			_list.SelectedIndex = _SelectIndex;
			_list.ScrollIntoView(_list.SelectedItem);
			_bSkipEvent = false;
		}
		public override void SetColor(bool dark)
		{
			frame.BorderBrush = new SolidColorBrush(xWakuColor);
			frame.Background = new SolidColorBrush(xBackColor);
			// The brushes come from the base-class colour fields, and the dark argument is not
			// read here.
			LayoutRoot.DataContext = new {
				TextBrush = new SolidColorBrush(xTextColor),
				BackBrush = new SolidColorBrush(xBackColor),
				BackgroundBrush = new SolidColorBrush(xLineColor),
				xTextColor,
				xLineColor,
			};
		}
		public override void FrameColor(Brush brus)
		{
			frame.BorderBrush = brus;
		}

		/// <summary>
		/// Lets another board mirror a selection without raising EventUpdate. It also stores the
		/// index so DispOn returns to it.
		/// </summary>
		public void Select(int index)
		{
			_bSkipEvent = true;
			_list.SelectedIndex = index;
			_list.ScrollIntoView(_list.SelectedItem);
			_SelectIndex = index;
			_bSkipEvent = false;
		}

		private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_bSkipEvent) {
				return;
			}
			var item = _list.SelectedItem as LocalCode;
			if (null != item) {
				// The index is sent along with the code so a receiver can mirror the choice
				// through Select.
				EventUpdate?.Invoke(this, new UpdateEventArgs(item.Code, _Area, _list.SelectedIndex));
			}
		}
		#region ボタンイベント
		private void LocalButton_Click(object sender, RoutedEventArgs e)
		{
			Local(sender, false);
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		#endregion
	}

	/// <summary>
	/// リストアイテム
	/// </summary>
	public class LocalCode
	{
		public string Title { get; set; }
		public string Code { get; set; }
	}
}
