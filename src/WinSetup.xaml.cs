/*
 * A settings board with two lists, regions in _list1 and places in _list2. It also has checkboxes
 * that show or hide other boards, and voice, microphone, help and close buttons. The constructor
 * fills both lists from the saved codes, reads each checkbox state from MainWindow.dispCheck, and
 * sets up the voice and microphone buttons from VoiceSupport and App.VListen.Enable. A user
 * selection raises EventUpdate with the area flag true for _list1 and false for _list2. Select
 * mirrors a selection made elsewhere under _bSkipEvent. Checkbox clicks go either to
 * BoardDispEvent or to MainWindow group methods, and the colour box raises EventSetColor.
 */
using ControlLibrary;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WeatherBoard
{
    /// <summary>
    /// WinSetup.xaml の相互作用ロジック
    /// </summary>
    public partial class WinSetup : BoardControl
    {
        public event EventUpdateHandler EventUpdate;
        public event EventColorHandler EventSetColor;
        public event EventHandler EventVoice;

        /// <summary>
        /// Set while the code changes a list selection, so the SelectionChanged handlers return
        /// early and raise no EventUpdate.
        /// </summary>
        bool _bSkipEvent = false;

        /// <summary>
        /// Read only in the constructor, so it must be set before a WinSetup is created to have any
        /// effect.
        /// </summary>
        public static bool VoiceSupport = false;

        public WinSetup(WeatherData data)
        {
            InitializeComponent();
            InitParam(BoardType._Setup, 0, -1, -1);

            Update(data.RegionCode, Properties.Settings.Default.AreaCode);
            Update(data.PlaceList, Properties.Settings.Default.LocalCode);

            SetPosition(offset, rotation, scale);
            SetColor(App.DarkMode);

            // Each checkbox starts from the main window's current display state for its board
            // type.
            var mw = Application.Current.MainWindow as MainWindow;
            _1days.IsChecked = mw.dispCheck(BoardType._1Days);
            _3days.IsChecked = mw.dispCheck(BoardType._3Days);
            _7days.IsChecked = mw.dispCheck(BoardType._7Days);
            _6hour.IsChecked = mw.dispCheck(BoardType._6Hour);
            _guide.IsChecked = mw.dispCheck(BoardType._Guide);
            _color.IsChecked = mw.dispCheck(BoardType._Color);

            App.VTalk.SetPopupMenu(Voice, App.vTalkList);
            Voice.DataContext = new { MenuVoiceOn = this.FindResource("VoiceOn"), MenuVoiceOff = this.FindResource("VoiceOff") };
            // Without voice support the voice button is both collapsed and disabled. The
            // microphone button follows App.VListen.Enable the same way.
            Voice.IsCollapsed = !VoiceSupport;
            Voice.IsEnabled = VoiceSupport;
            SetVoice();
            Lisen.DataContext = new { MenuMicOn = this.FindResource("MicOn"), MenuMicOff = this.FindResource("MicOff") };
            Lisen.IsCollapsed = !App.VListen.Enable;
            Lisen.IsEnabled = App.VListen.Enable;
            SetListen();

            Help.DataContext = new { MenuHelp = this.FindResource("Help") };
        }

        /// <summary>
        /// 一部のチェックボックス表示状態の変更
        /// 左クリックイベント等の反応によらない
        /// </summary>
        /// <param name="type"></param>
        /// <param name="disp"></param>
        public void SetCheck(BoardType type, bool disp)
        {
            // Both _6Hour and _6Hour1 drive the single _6hour checkbox. Setting IsChecked from
            // code does not raise Click, so no Click handler runs from here.
            if (BoardType._1Days == type) {
                _1days.IsChecked = disp;
            }
            if (BoardType._3Days == type) {
                _3days.IsChecked = disp;
            }
            if (BoardType._7Days == type) {
                _7days.IsChecked = disp;
            }
            if (BoardType._6Hour == type) {
                _6hour.IsChecked = disp;
            }
            if (BoardType._6Hour1 == type) {
                _6hour.IsChecked = disp;
            }
            if (BoardType._Guide == type) {
                _guide.IsChecked = disp;
            }
            if (BoardType._Color == type) {
                _color.IsChecked = disp;
            }
        }

        /// <summary>
        /// アップデート
        /// </summary>
        /// <param name="code">地域コード</param>
        /// <param name="local">地域</param>
        /// <param name="index"></param>
        private void Update(string code, bool local, int index)
        {
            // Raises EventUpdate only when there is a subscriber.
            if (null != EventUpdate) {
                EventUpdate(this, new UpdateEventArgs(code, local, index));
            }
        }

        /// <summary>
        /// Uses the same rules as the other overloads: with no match the first entry is selected,
        /// and with duplicate codes the last match wins. Unlike WinLocal, no index is kept for
        /// later restoring.
        /// </summary>
        public void Update(List<REGIONDATA> vArea, string code)
        {
            _list1.Items.Clear();
            int sel = 0;
            foreach (var data in vArea) {
                if (data.code == code) {
                    sel = _list1.Items.Count;
                }
                _list1.Items.Add(new LocalCode { Title = data.region, Code = data.code });
            }

            _bSkipEvent = true;
            _list1.SelectedIndex = sel;
            _list1.ScrollIntoView(_list1.SelectedItem);
            _bSkipEvent = false;
        }
        public void Update(List<PLACECODE> vPlace, string code)
        {
            _list2.Items.Clear();
            int sel = 0;
            foreach (var data in vPlace) {
                if (data.code == code) {
                    sel = _list2.Items.Count;
                }
                _list2.Items.Add(new LocalCode { Title = data.place, Code = data.code });
            }

            _bSkipEvent = true;
            _list2.SelectedIndex = sel;
            _list2.ScrollIntoView(_list2.SelectedItem);
            _bSkipEvent = false;
        }

        public override void SetColor(bool dark)
        {
            frame.BorderBrush = new SolidColorBrush(xWakuColor);
            frame.Background = new SolidColorBrush(xBackColor);
            LayoutRoot.DataContext = new {
                TextBrush = new SolidColorBrush(xTextColor),
                BackBrush = new SolidColorBrush(xBackColor),
                xTextColor, xLineColor,
            };
        }

        public override void FrameColor(Brush brus)
        {
            frame.BorderBrush = brus;
        }

        /// <summary>
        /// sel.Area picks the list: true means the region list and false the place list. The index
        /// is applied without raising EventUpdate.
        /// </summary>
        public void Select(UpdateEventArgs sel)
        {
            _bSkipEvent = true;
            if (sel.Area) {
                _list1.SelectedIndex = sel.Index;
                _list1.ScrollIntoView(_list1.SelectedItem);
            }
            else {
                _list2.SelectedIndex = sel.Index;
                _list2.ScrollIntoView(_list2.SelectedItem);
            }
            _bSkipEvent = false;
        }
        private void list1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bSkipEvent) {
                return;
            }
            var item = _list1.SelectedItem as LocalCode;
            if (null != item) {
                Update(item.Code, true, _list1.SelectedIndex);
            }
        }

        private void list2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bSkipEvent) {
                return;
            }
            var item = _list2.SelectedItem as LocalCode;
            if (null != item) {
                Update(item.Code, false, _list2.SelectedIndex);
            }
        }

        private void CheckBox_3DaysClick(object sender, RoutedEventArgs e)
        {
            // The 3-day, 7-day and guide boxes send a DispEventArgs for their board type with the
            // new checked state.
            BoardDispEvent(new DispEventArgs(BoardType._3Days, (bool)_3days.IsChecked, 0, -1, -1, AnimationType.Auto), false);
        }

        private void CheckBox_7DaysClick(object sender, RoutedEventArgs e)
        {
            BoardDispEvent(new DispEventArgs(BoardType._7Days, (bool)_7days.IsChecked, 0, -1, -1, AnimationType.Auto), false);
        }

        private void CheckBox_1DaysClick(object sender, RoutedEventArgs e)
        {
            // The 1-day and 6-hour boxes hand their state to MainWindow group methods instead of
            // BoardDispEvent.
            var mw = Application.Current.MainWindow as MainWindow;
            mw.OneDaysGroup((bool)_1days.IsChecked);
        }

        private void CheckBox_6HourClick(object sender, RoutedEventArgs e)
        {
            var mw = Application.Current.MainWindow as MainWindow;
            mw.SixHourGroup((bool)_6hour.IsChecked);
        }

        private void CheckBox_GuideClick(object sender, RoutedEventArgs e)
        {
            BoardDispEvent(new DispEventArgs(BoardType._Guide, (bool)_guide.IsChecked, 0, -1, -1, AnimationType.Auto), false);
        }

        private void CheckBox_ColorClick(object sender, RoutedEventArgs e)
        {
            var button = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (null == button) {
                return;
            }
            // The anchor point is 40 units right of the button's top-left corner, converted to
            // screen coordinates.
            EventSetColor?.Invoke(this, new PointEventArgs(button.PointToScreen(new Point(40, 0)), (bool)button.IsChecked, true));
        }

        private void SetVoice()
        {
            // The tooltip comes from the talk list, and the button is drawn disabled when
            // App.Voice is false.
            App.VTalk.SetVoiceTip(Voice, App.vTalkList);
            Voice.IsDisable = !App.Voice;
        }

        private void VoiceButton_Click(object sender, RoutedEventArgs e)
        {
            // Flips talking on or off, refreshes the button, then notifies EventVoice listeners.
            App.VTalk.Talk = !App.VTalk.Talk;
            SetVoice();
            EventVoice?.Invoke(this, new EventArgs());
        }

        public void SetListen()
        {
            // Tooltip and disabled look both follow the saved Listen setting.
            Lisen.ToolTip = Properties.Settings.Default.Listen ? "マイク:On" : "マイク:Off";
            Lisen.IsDisable = !Properties.Settings.Default.Listen;
        }

        private void LisenButton_Click(object sender, RoutedEventArgs e)
        {
            // The setting is flipped first and then applied. If SetState returns false, the button
            // is disabled and Listen is forced to false. So a failed switch leaves the microphone
            // off and the button unusable until it is enabled again elsewhere.
            Properties.Settings.Default.Listen = !Properties.Settings.Default.Listen;
            if (!App.VListen.SetState(Properties.Settings.Default.Listen)) {
                Lisen.IsEnabled = false;
                Properties.Settings.Default.Listen = false;
            }
            SetListen();
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            // The rectangle uses the host window's position but this board's own Width and Height.
            App.AboutDlg(win, new Rect(win.Left, win.Top, Width, Height));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
