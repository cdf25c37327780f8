/*
 * Runs the application window that drives a set of floating weather board windows. A hidden
 * WebView2 control loads the forecast page for the selected local code, an injected script returns
 * chosen page fragments, and App.Weather parses them before the boards are refreshed. The first
 * successful load runs InitLoaded, which builds the main board window and restores the saved
 * boards; later loads, started by a ten-minute timer or by the user, only push new data. Keys,
 * tray menu items and numbered voice commands all end in Board_EventDisp, which finds, creates,
 * shows or hides boards in the shared _vBoard list by type and index. Closing is intercepted once
 * so that settings can be saved and the WebView2 cache folder deleted before the real close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using WeatherBoard.Properties;

namespace WeatherBoard
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region フィールド

        /// <summary>
        /// Style index and bit used by OnSourceInitialized to remove the system menu, and the
        /// settings-change message that WndProc watches.
        /// </summary>
        private const int  GWL_STYLE        = -16;
        private const long WS_SYSMENU       = 0x00080000L;
        private const int  WM_WININICHANGE  = 0x001A;

        /// <summary>
        /// Set only after the Closing handler has finished its cleanup; while it is false, every
        /// close request is cancelled and turned into the asynchronous shutdown sequence.
        /// </summary>
        private bool _canClose = false;
        /// <summary>
        /// Becomes true after the first AllUpdate call, so InitLoaded runs once and later updates
        /// only refresh data.
        /// </summary>
        private bool _LoadedEnd = false;
        /// <summary>
        /// Re-entrancy guard for MainWindow_KeyDown: a key that arrives while another key command
        /// is still running is ignored.
        /// </summary>
        private bool _KeyCommand = false;
        /// <summary>
        /// While true, a close event from the main board closes the application. MainHidden clears
        /// it so that the next main-board close event only hides the board, and Board_EventClose
        /// then sets it back to true.
        /// </summary>
        private bool _EnableClose = true;
        /// <summary>
        /// Keeps TimeUpdate from starting a second check while one is in progress.
        /// </summary>
        private bool _TimerActive = false;
        /// <summary>
        /// Polling flag for GetLocalData; cleared before each navigation and set to true by
        /// NavigationCompleted or by a successful scrape.
        /// </summary>
        private bool _NavComplete = false;
        private NotifyIconMsg.NotifyIconEx _notify;
        /// <summary>
        /// Started in InitLoaded; each tick calls TimeUpdate, which reloads only when the data is
        /// old enough.
        /// </summary>
        private DispatcherTimer _reloadTimer = new DispatcherTimer();
        /// <summary>
        /// Board whose frame carries the active highlight; null until the first board is activated.
        /// </summary>
        private BoardControl _active;
        /// <summary>
        /// Board that last asked to be read aloud, so that closing that board can cancel its
        /// speech.
        /// </summary>
        private BoardControl _talking;
        /// <summary>
        /// Local code of the last requested page; a repeat request for the same code reloads
        /// instead of navigating.
        /// </summary>
        private string _BeforeCode = string.Empty;
        /// <summary>
        /// Every open board window. From InitLoaded until AllClose clears it, index 0 is the main
        /// board window, and several methods read _vBoard[0] on that basis.
        /// </summary>
        private List<BoardWindow> _vBoard = new List<BoardWindow>();
        /// <summary>
        /// Main board control, created in the constructor and wrapped in the first BoardWindow by
        /// InitLoaded.
        /// </summary>
        private WinBoards MainBoard;

        /// <summary>
        /// Handle from WindowInteropHelper; it is zero before the window source exists, so it is
        /// read from OnSourceInitialized onward.
        /// </summary>
        private IntPtr Handle
        {
            get
            { return (new WindowInteropHelper(this)).Handle; }
        }

        /// <summary>
        /// Falls back to MainBoard until a board has been activated, so callers get a board even
        /// before any activation.
        /// </summary>
        public BoardControl ActiveCtrl
        {
            get 
            {
                if(_active==null)
                    return MainBoard;

                return _active;
            }
        }
        #endregion


        /// ------------------------------------------------------------------
        /// <summary>
        ///     コンストラクタです。</summary>
        // ------------------------------------------------------------------
        public MainWindow()
        {
            InitializeComponent();

            Loaded              += MainWindow_Loaded;
            KeyDown             += MainWindow_KeyDown;
            Activated           += MainWindow_Active;

            // A recovery request, recorded with Ctrl+Z on the previous run, resets the stored
            // settings, empties the saved board list and rebuilds the default layout including the
            // setup board.
            if (Properties.Settings.Default.Recovery == true)
            {
                Properties.Settings.Default.InitialState();
                Properties.Settings.Default.WinList.Clear();
                Placement(true);
            }

            // Board colors are initialized before any board control, including MainBoard below, is
            // created and colored.
            BoardControl.InitColor();

            // The first close is cancelled and the window hidden; boards are closed, settings
            // saved and the WebView2 cache removed, and only then is _canClose set and Close
            // called again, which passes straight through the check at the top.
            Closing += async (s, e) =>
            {
                if (_canClose)
                    return;

                e.Cancel = true;
                Visibility = Visibility.Hidden;

                // ボードクローズ
                AllClose();

                // システム通知を止める
                SystemEvents.SessionEnding -= SystemEvents_SessionEnding;

                // レジストリに保存
                Properties.Settings.Default.Voice      = App.VTalk.Talk;
                // Speech state, talker and theme are written together with the area and local
                // codes by SaveSetting.
                Properties.Settings.Default.Talker     = App.VTalk.AvatorNo;
                Properties.Settings.Default.DarkMode   = App.DarkMode;
                Properties.Settings.Default.SaveSetting(App.AreaCode, App.LocalCode);

                // Awaited so that the WebView2 browser process has exited and the cache folder is
                // deleted before the second Close.
                await CacheDelete();

                // システム通知をクローズ
                if(_notify!=null)
                    _notify.Dispose();

                // Must be set before Close, otherwise the re-entered handler would cancel again
                // and repeat the cleanup.
                _canClose = true;
                Close();
            };

            // 天気ボードコントロール ----------------------------------------------
            MainBoard = new WinBoards();
            // The main board gets the current theme and reports close, display and shortcut
            // requests back to this window.
            MainBoard.SetColor(App.DarkMode);
            MainBoard.EventClose    += new EventCloseHandler(  Board_EventClose);
            MainBoard.EventDisp     += new EventDispHandler(   Board_EventDisp);
            MainBoard.EventShortcut += new EventHandler(       Board_EventShortcut);

            // Tray icon with the menu from TrayMenu; ChangeTheme later replaces its menu with a
            // new one.
            _notify = new NotifyIconMsg.NotifyIconEx(new Uri("pack://application:,,,/Resources/Weather.ico"), Title, TrayMenu());
        }

        /// ------------------------------------------------------------------
        /// <summary>
        ///     Loaded イベント ハンドラです。</summary>
        // ------------------------------------------------------------------
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // WebView2 keeps its user data in a cache folder under App.WorkPath; CacheDelete
            // removes the same folder at exit.
            try
            {
                var env = Path.Combine(App.WorkPath, "cache");
                var webView2Environment = await CoreWebView2Environment.CreateAsync(null, env);
                await webView2.EnsureCoreWebView2Async(webView2Environment);
            }
            catch (Exception ex)
            {
                // On failure a warning is shown and Close starts the normal closing sequence; the
                // code after the catch still runs.
                ControlLibrary.MsgBox.Show(this,"WebView2の初期化に失敗しました。\n\n"+ex.Message, Title, 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                Close();
            }

            // 天気ボード初期化 ----------------------------------------------------
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;

            // Lets the window be dragged with the left mouse button.
            MouseLeftButtonDown += (se, ex) =>
            {
                DragMove();
            };
        }

        /// <summary>
        /// Handles the result of WebView2 initialization; on failure nothing further happens here.
        /// On success the page helper script is registered, the navigation flag is hooked, and
        /// LoadPlace is started with LoadLocalWeather as its callback, which leads to the first
        /// page fetch.
        /// </summary>
        private async void OnCoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                // Registered before any navigation, so getHtml exists in every document the
                // control loads; it joins the outer HTML of six elements looked up by id, and
                // GetLocalData calls it repeatedly.
                await webView2.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("function getHtml() { let html = document.getElementById('forecast-area-buttons').outerHTML+ document.getElementById('short-table-container').outerHTML+ document.getElementById('warning-comment-container').outerHTML+ document.getElementById('short-overview-container').outerHTML+ document.getElementById('short-explain-container').outerHTML+ document.getElementById('week-table-container').outerHTML; return html; }");
                // NavigationCompleted also sets the polling flag read by GetLocalData.
                webView2.CoreWebView2.NavigationCompleted += (s, a) =>
                {
                    _NavComplete = true;
                };
                App.Weather.LoadPlace(Properties.Settings.Default.AreaCode, Properties.Settings.Default.LocalCode,
                    new Func<bool>(LoadLocalWeather));
            }
        }

        /// <summary>
        /// WebView2から気象予報を取得する
        /// </summary>
        /// <param name="code">
        ///     地点コード</param>
        public void GetLocalData(string code)
        {
            // Forecast page address for the given local code.
            string url = "https://www.jma.go.jp/bosai/forecast/#area_type=class20s&area_code="+code;
            _NavComplete = false;

            // Invoke returns as soon as the async lambda reaches its first await, so GetLocalData
            // returns before the page has been read and AllUpdate runs later on the dispatcher.
            Dispatcher.Invoke(async()=>
            {
                // A request for the same code as last time reloads the current page instead of
                // navigating to the same address.
                if(code == _BeforeCode)
                    webView2.CoreWebView2.Reload();
                else
                    webView2.CoreWebView2.Navigate(url);
                _BeforeCode = code;

                // Every 100 ms the script result is passed to Scraping. Each pass overwrites
                // _NavComplete with the Scraping result just before the loop test, so the loop
                // ends only when Scraping returns true.
                while( !_NavComplete)
                {
                    await Task.Delay(100);
                    var html = await webView2.CoreWebView2.ExecuteScriptAsync("getHtml()");
                    _NavComplete = App.Weather.Scraping(System.Text.RegularExpressions.Regex.Unescape(html));
                }
                // The first successful scrape reaches InitLoaded through AllUpdate; later ones
                // refresh every board.
                AllUpdate();
            });
        }

        /// ------------------------------------------------------------------
        /// <summary>
        ///     地元の天気を取得する </summary>
        /// <returns>
        ///     結果</returns>
        // ------------------------------------------------------------------
        public bool LoadLocalWeather()
        {
            // Uses the local code stored in the settings.
            GetLocalData(Properties.Settings.Default.LocalCode);
            // Reads App.Weather.IsError when GetLocalData returns, which is before the new page
            // has been scraped.
            return App.Weather.IsError == false;
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     システム通知メニューからボードを選択 </summary>
        /// <param name="item">
        ///     ボードリソース名</param>
        /// <returns>
        ///     ボード種類</returns>
        // ------------------------------------------------------------------
        private BoardType getMenuType(string item)
        {
            // Tray item names map to forecast board types; _Main, _Rain and all other names give
            // _Unknown, which callers treat as not a forecast board.
            switch (item)
            {
                case "_1Days":	return BoardType._1Days;
                case "_3Days":  return BoardType._3Days;
                case "_7Days":  return BoardType._7Days;
                case "_6Hour":  return BoardType._6Hour;
                case "_Guide":  return BoardType._Guide;
            }

            return BoardType._Unknown;
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     システム通知 MenuOpening ハンドラです。</summary>
        // ------------------------------------------------------------------
        private void Tray_MenuOpening(object sender, RoutedEventArgs e)
        {
            // Refreshes the check marks each time the tray menu opens, since board visibility can
            // change through keys, voice or the boards themselves.
            ContextMenu menu = sender as ContextMenu;
            if(menu == null)
                return;

            foreach (var item in menu.Items)
            {
                MenuItem mi = item as MenuItem;
                if(mi != null)
                {
                    var type = getMenuType(mi.Name);
                    if (BoardType._Unknown != type)
                    {
                        mi.IsCheckable  = true;
                        // dispCheck checks whole groups: the _1Days item is checked when any day
                        // board is visible, the _6Hour item when any six-hour board is.
                        mi.IsChecked    = dispCheck(type);
                    }
                    else
                    if (mi.Name == "_Main")
                    {
                        mi.IsCheckable  = true;
                        // The board list is empty until the first forecast has loaded.
                        mi.IsChecked    = 0 < _vBoard.Count && _vBoard[0].Visibility == Visibility.Visible;
                    }
                }
            }
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     システム通知 _Main ハンドラです。</summary>
        // ------------------------------------------------------------------
        private void Tray_Main_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing before InitLoaded has created the main board window.
            if(0 == _vBoard.Count)
                return;
            var win = _vBoard[0];
            // Toggles by the control's Disp state. Showing restores the window from minimized,
            // animates the board in, activates it and clears MainHide; hiding goes through
            // MainHidden and sets MainHide so the state is restored on the next start.
            if(!win.Control.Disp)
            {
                WindowState     = WindowState.Normal;
                win.Visibility  = Visibility.Visible;
                win.Control.Animation(true, AnimationType.Auto);
                win.Control.SaveDisp(true);
                Board_EventActive(win.Control);
                win.Activate();

                Properties.Settings.Default.MainHide = false;
            }
            else
            {
                MainHidden();
                Properties.Settings.Default.MainHide = true;
            }
        }

        /// <summary>
        /// Hides the main board with an animation and moves activation to the most recently added
        /// board. Clearing _EnableClose first makes Board_EventClose absorb the main board's next
        /// close event instead of closing the application. Returns true only when another board
        /// exists.
        /// </summary>
        private bool  MainHidden()
        {
            _EnableClose        = false;
            _vBoard[0].Control.Animation(false, AnimationType.Auto);
            if(1 < _vBoard.Count)
            {
                var win = _vBoard.Last();
                if(win!=null)
                {
                    Board_EventActive(win.Control);
                    win.Activate();
                }
                return true;
            }
            return false;
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     システム通知 _*days, _Guide, _6Hour ハンドラです。</summary>
        // ------------------------------------------------------------------
        private void Tray_WeatherBoard(object sender, RoutedEventArgs e)
        {
            // Toggles by group state from dispCheck: _1Days and _6Hour go through their group
            // methods, which remember which members were open, while _3Days, _7Days and _Guide
            // toggle one board at index 0.
            MenuItem mi = sender as MenuItem;
            if(mi==null)
                return;

            var type = getMenuType(mi.Name);
            if(BoardType._Unknown != type)
            {
                bool disp = dispCheck(type);
                if(BoardType._1Days == type)
                {
                    OneDaysGroup(!disp);
                }
                else
                if( BoardType._6Hour == type)
                {
                    SixHourGroup(!disp);
                }
                else
                {
                    Board_EventDisp(this, new DispEventArgs(type, !disp, 0, -1, -1, AnimationType.Auto));
                }
            }
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     システム通知 _Rain, _Nowc, _Kiki ハンドラです。</summary>
        // ------------------------------------------------------------------
        private void Tray_Rain_Click(object sender, RoutedEventArgs e)
        {
            // These four handlers minimize the window and open a map page; Nowcast, Kikikuru and
            // River need coordinates for the stored local code.
            HeavyRain();
        }
        private void Tray_Nowc_Click(object sender, RoutedEventArgs e)
        {
            Nowcast();
        }
        private void Tray_Kikikuru_Click(object sender, RoutedEventArgs e)
        {
            Kikikuru();
        }
        private void Tray_River_Click(object sender, RoutedEventArgs e)
        {
            River();
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     システム通知 Exit ハンドラです。</summary>
        // ------------------------------------------------------------------
        private void Tray_Exit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     canvas配置終了しているとき </summary>
        // ------------------------------------------------------------------
        private void InitLoaded()
        {
            // Ten-minute interval; each tick reloads only when TimeUpdate finds the published data
            // old enough.
            _reloadTimer.Tick       += new EventHandler(reloadTimer_Tick);          // タイマーイベント追加
            _reloadTimer.Interval    = new System.TimeSpan(0, 10, 0);                // 10分
            _reloadTimer.Start();

            // 情報更新
            UpdateTip();

            // メインボードをセット ------------------------------------------
            BoardWindow win = new BoardWindow(MainBoard, AnimationType.Auto);
            // The main board window shares the key and activation handlers used by every other
            // board.
            win.KeyDown             += this.MainWindow_KeyDown;
            win.Activated           += this.MainWindow_Active;
            win.EventActive         += this.MainWindow_EventActive;
            // Added first, so it becomes _vBoard[0].
            _vBoard.Add(win);

            // 保存情報からボードを復元
            foreach (WindowParam w in Properties.Settings.Default.WinList.ToArray())
            {
                if(w._disp)
                {
                    switch(w._type)
                    {
                        case BoardType._Main:
                            continue;

                        case BoardType._1Days:
                        case BoardType._6Hour1:
                            Board_EventDisp(this, new DispEventArgs(w._type, true, w._index, -1, -1, AnimationType.None));
                            break;

                        case BoardType._Guide:
                        case BoardType._Setup:
                        case BoardType._3Days:
                        case BoardType._7Days:
                        case BoardType._6Hour:
                            Board_EventDisp(this, new DispEventArgs(w._type, true, 0, -1, -1, AnimationType.None));
                            break;
                    }
                }
            }

            // メインボードを表示 --------------------------------------------
            win.Owner   = this;
            // The main board starts topmost; FrameColor later ties this to whether a board is
            // active.
            win.Topmost = true; 

            // 最終ON/OFF
            if(Properties.Settings.Default.MainHide)
            {
                // When the main board was hidden at exit it starts hidden, and MainHidden runs so
                // its next close event is absorbed and activation moves to the last restored
                // board.
                win.Hide(); 
                MainHidden();
            }
            else
            {
                win.Show();
            }

            // タスクバーアイコンの表示を遅らせて設定
            Dispatcher.InvokeAsync(async () =>
            {
                // The taskbar setting is applied 1.5 seconds after the boards are shown.
                await Task.Delay(1500);
                ShowInTaskbar = Properties.Settings.Default.TaskBarIcon;
            });
        }


        // ------------------------------------------------------------------
        /// <summary>
        ///     メインウィンドウのハンドルが作られた直後に発生します。 </summary>
        /// <param name="e">
        ///     イベント引数</param>
        // ------------------------------------------------------------------
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Once the handle exists, the WS_SYSMENU bit is cleared from the window style, which
            // removes the system menu and its caption buttons; the 0xFFFFFFFF mask keeps only the
            // low 32 bits of the style. WndProc is then hooked to watch for setting changes.
            base.OnSourceInitialized(e);

            // IntPtrにウィンドウハンドルを格納
            IntPtr hWnd = this.Handle;

            // ウィンドウプロパティを取得
            long info = ControlLibrary.Win32API.GetWindowLongPtr(hWnd, GWL_STYLE);

            // WS_SYSMENU(システムメニュー) を外す
            info &= 0xFFFFFFFFL & ~WS_SYSMENU;

            // ウィンドウプロパティをセット
            ControlLibrary.Win32API.SetWindowLongPtr(hWnd, GWL_STYLE, (IntPtr)info);

            HwndSource source = HwndSource.FromHwnd(this.Handle);
            source.AddHook(new HwndSourceHook(WndProc));
        }

        /// <summary>
        /// 天気情報取得後、ボードを更新する
        /// </summary>
        public void AllUpdate()
        {
            // The first call builds the board windows through InitLoaded instead of pushing data;
            // those boards are constructed with App.Weather.
            if(!_LoadedEnd)
            {
                InitLoaded();
                _LoadedEnd = true;
                return;
            }

            // Later calls push the new forecast to every board and refresh the main board tip.
            foreach(var win in _vBoard)
            {
                win.Control.OnSetData(App.Weather);
            }
            UpdateTip();
        }

        /// <summary>
        /// 音声コマンドでボードを表示・読み上げる
        /// </summary>
        /// <param name="no">
        ///     コマンド番号</param>
        public void OnSpeeking(int no)
        {
            // Commands 10 to 12 map to day indexes 0 to 2, so 11 becomes day 1. If the three-day
            // board is visible it is activated instead; otherwise an open day board is activated,
            // or OneDayDisp opens it.
            if(10 <= no && no <= 12)
            {
                no -= 10;
                if(isDisp(BoardType._3Days, 0))
                    SetActive(BoardType._3Days, 0);
                else
                if(isDisp(BoardType._1Days, no))
                    SetActive(BoardType._1Days, no);
                else
                    OneDayDisp(no);
            }
            else
            if(30 == no)
            {
                // Command 30 shows the guide board without toggling, so repeating the command
                // keeps it open.
                Board_PanelDisp(BoardType._Guide, 0, false);
            }

            // The command is then offered to each board in list order, and the first board that
            // returns true ends the loop.
            foreach(var win in _vBoard)
            {
                if(win.Control.OnSpeeking(no))
                    return;
            }
        }

        /// <summary>
        /// 音声コマンドを実行する
        /// </summary>
        /// <param name="no">
        ///     コマンド番号</param>
        public void OnCommand(int no)
        {
            // Numeric voice commands: 50 shows the seven-day board, 100 and 101 switch to dark and
            // light theme, 102 to 105 open the map pages, 106 brings the main board forward, 500
            // hides the active board and 999 closes the application; other numbers are ignored.
            switch(no)
            {
                case 50:
                    Board_PanelDisp(BoardType._7Days, 0, false);
                    break;

                case 100:
                case 101:
                    ChangeTheme(no == 100);
                    break;

                case 102:
                    HeavyRain();
                    break;

                case 103:
                    River();
                    break;

                case 104:
                    Nowcast();
                    break;

                case 105:
                    Kikikuru();
                    break;

                case 106:
                    // A hidden main board is toggled back on through the tray handler; a visible
                    // one is restored from minimized and activated.
                    if(Properties.Settings.Default.MainHide)
                    {
                        Tray_Main_Click(this, null);
                    }
                    else
                    {
                        WindowState = WindowState.Normal;
                        var win = _vBoard[0];
                        Board_EventActive(win.Control);
                        win.Activate();
                    }
                    break;

                case 500:
                    // Needs an active board; hiding the main board goes through MainHidden so the
                    // application stays open.
                    if(_active == null)
                        break;

                    if(BoardType._Main != _active.Type)
                    {
                        Board_EventDisp(this, new DispEventArgs(_active.Type, false, _active.Index, -1, -1, AnimationType.Auto));
                    }
                    else
                    {
                        MainHidden();
                        Properties.Settings.Default.MainHide = true;
                    }
                    break;

                case 999:
                    Close();
                    break;
            }
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     メッセージを処理する為にオーバーライドされます。 </summary>
        /// <param name="hwnd">
        ///     ウィンドウハンドル</param>
        /// <param name="msg">
        ///     メッセージID</param>
        /// <param name="wParam">
        ///     メッセージの最初のパラメータ</param>
        /// <param name="lParam">
        ///     メッセージの２番目のパラメータ</param>
        /// <param name="handled">
        ///     メッセージの処理の指示</param>
        /// <returns>
        ///     戻り値</returns>
        // ------------------------------------------------------------------
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_WININICHANGE carries a setting name in lParam, and "ImmersiveColorSet" is sent
            // when the Windows color theme changes. Only an actual change of dark mode switches
            // the theme and updates the checkbox of any open color board. handled is set for every
            // WM_WININICHANGE, not only for the theme one.
            if( WM_WININICHANGE == msg )
            {
                // WM_WININICHANGEメッセージのlParamをIntPtrから文字列としてマーシャリングする
                string lParamValue = System.Runtime.InteropServices.Marshal.PtrToStringAuto(lParam);

                if ("ImmersiveColorSet"==lParamValue)
                {
                    bool isDark = ControlLibrary.Libs.isDarkMode();
                    if (App.DarkMode != isDark)
                    {
                        ChangeTheme(isDark);

                        foreach (BoardWindow b in _vBoard)
                        {
                            WinColor win = b.Control as WinColor;
                            if(win!=null)
                                win.SetCheckBox(isDark);
                        }
                    }
                }
                handled = true;
            }
            return IntPtr.Zero;
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            // Each board window is rescaled from the old and new DPI values.
            foreach (BoardWindow b in _vBoard)
            {
                b.DpiChange(oldDpi, newDpi);
            }
        }

        /// <summary>
        /// ボードの初期配置
        /// </summary>
        /// <param name="setting">
        ///     設定ボードも配置する</param>
        private void Placement(bool setting)
        {
            // Writes default positions for a 3x3 grid into WinList, removing old _Main and _1Days
            // entries first so none are duplicated. Cell sizes 140x148 and the 88x88 main board
            // are scaled by DPI. At scale 1.0 on a 1920x1080 primary screen, gw = (1920-420)/2 =
            // 750 and gh = (1080-444)/2 = 318, so cell (0,0) lands at 758,326 and the centre main
            // board at (1920-88)/2+4 = 920, 500.
            var sa = ControlLibrary.Win32API.GetPrimaryScreen();

            Properties.Settings.Default.WinList.RemoveAll(n=> n._type == BoardType._Main || BoardType._1Days == n._type );

            var dpi = VisualTreeHelper.GetDpi(this);
            var dpiscale = dpi.DpiScaleX;

            var w = 140* dpiscale;
            var h = 148* dpiscale;
            var wam= 88*dpiscale;
            var ham= 88* dpiscale;

            double gw = (sa.Width  - w*3) /2;
            double gh = (sa.Height - h*3) /2;

            // Numbers the eight outer cells 0 to 7 in row order; these become the _1Days indexes.
            int cnt=0;

            for(int y=0; y<3; y++)
            {
                for(int x=0; x<3; x++)
                {
                    int px,py;
                    // The centre cell holds the main board, centred on the screen rather than on
                    // the grid cell.
                    if(1==x && 1==y)
                    {
                        px = (int)((sa.Width  - wam)/2 + 4*dpiscale);
                        py = (int)((sa.Height - ham)/2 + 4*dpiscale);

                        Properties.Settings.Default.WinList.Add(new WindowParam(BoardType._Main, 0, px, py, 1.0, true, false, 0));
                    }
                    else
                    {
                        px = (int)(w*x + gw + 8*dpiscale);
                        py = (int)(h*y + gh + 8*dpiscale);

                        Properties.Settings.Default.WinList.Add(new WindowParam(BoardType._1Days,cnt++, px, py, 1.0, true, false, 0));
                    }
                }
            }
            // The setup board goes to the right of the grid in the middle row: with the numbers
            // above px = 420+750+8 = 1178 and py = 148+318+8 = 474. It moves left or up only by
            // the amount a 393x310 board would pass the screen edge.
            if(setting)
            {
                Properties.Settings.Default.WinList.RemoveAll(n => BoardType._Setup == n._type );

                int px = (int)(w*3 + gw + 8*dpiscale);
                int py = (int)(h*1 + gh + 8*dpiscale);
                var ww = 393*dpiscale + px;
                var wh = 310*dpiscale + py;
                if(sa.Width < ww )
                {
                    px -= (int)(ww - sa.Width);
                }
                if(sa.Height < wh)
                {
                    py -= (int)(wh - sa.Height);
                }
                Properties.Settings.Default.WinList.Add(new WindowParam(BoardType._Setup, 0, px, py, 1.0, false, false, 0));
            }
        }

        /// <summary>
        /// 溜まっているメッセージを処理する
        /// </summary>
        public void DoEvents()
        {
            // Pushes a nested dispatcher frame that ends when a Background-priority callback runs,
            // so all pending work of higher priority, such as rendering and input, is processed
            // first. Alignment calls it in a loop to let animations advance.
            DispatcherFrame frame = new DispatcherFrame();

            DispatcherOperationCallback callbck = delegate (object obj) 
            {
                ((DispatcherFrame)obj).Continue = false;
                return null;
            };

            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, callbck, frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Re-lays out the day boards: visible boards other than the main one rotate out, the
        /// shared BoardControl._animation counter is pumped down to zero, Placement rewrites
        /// default positions, every day board is shown, and after another wait the main board
        /// rotates in at its new position. The waits keep the hide and show animations from
        /// overlapping.
        /// </summary>
        private void Alignment()
        {
            // 非表示アニメーション ----------------------------
            foreach (var board in _vBoard)
            {
                if( BoardType._Main != board.Type && board.Disp)
                {
                    board.Animation(false, AnimationType.Rotate);
                }
            }

            while(0 < BoardControl._animation)
            {
                DoEvents();
            }

            // 座標データ作成 ------------------------------------
            MainBoard.Opacity = 0;  // 透明
            Placement(false);

            // 表示アニメーション ------------------------------
            for(int i=0; i<App.Max1Days; i++)
            {
                // Shows every index from 0 to App.Max1Days-1, whatever was open before.
                Board_EventDisp(this, new DispEventArgs(BoardType._1Days, true, i,-1,-1 ,AnimationType.Auto));
            }

            while(0 < BoardControl._animation)
            {
                DoEvents();
            }

            // メインボード表示 -------------------------------
            // メインボードを透明にしてから表示するとローテーションが起動しない

            WindowParam param = Properties.Settings.Default.WinList.Find(n => n._type == BoardType._Main);

            // _vBoard[0] is the main board window; param is the entry Placement just wrote.
            var mb = _vBoard[0];
            mb.Position(param._pos);
            mb.Animation(true, AnimationType.Rotate);
            mb.Activate();
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     キープレスイベント ハンドラです。</summary>
        // ------------------------------------------------------------------
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // 2重シフトキーを防ぐ
            if (_KeyCommand)
                return;
            // The flag is cleared after KeyCommand returns, so key events raised while a command
            // runs are dropped.
            _KeyCommand = true;

            if(KeyCommand(sender, e))
            {
                e.Handled = true;
            }
            _KeyCommand = false;
        }

        /// <summary>
        /// キーコマンドを処理する
        /// </summary>
        /// <param name="sender">
        ///     送信オブジェクト</param>
        /// <param name="e">
        ///     キーイベント引数</param>
        private bool KeyCommand(object sender, KeyEventArgs e)
        {
            // Returns true when the key was used, which marks the event handled; unlisted keys,
            // and S without voice support, return false.
            switch(e.Key)
            {
                case Key.Escape:            Close();                break;

                // Delete closes the application from the main board or the main window and hides
                // any other board.
                case Key.Delete:
                    var win = sender as BoardWindow;
                    if(win!=null)
                    {
                        if(BoardType._Main == win.Type)
                            Close();
                        else
                            Board_EventDisp(this, new DispEventArgs(win.Type, false, win.Index, -1, -1, AnimationType.Auto));
                    }
                    else
                    {
                        var mw = sender as MainWindow;
                        if(mw!=null)
                            Close();
                    }
                    break;

                // Add, PageUp and Oem7 enlarge and the other keys shrink; Back also passes true as
                // the second argument. With Ctrl every visible forecast board is scaled, otherwise
                // only the board that got the key.
                case Key.Back:
                case Key.Prior:
                case Key.Next:
                case Key.Add:
                case Key.Subtract:
                case Key.Oem5:          // \
                case Key.Oem7:          // ^
                    // 拡大縮小
                    if(Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        foreach(BoardWindow w in _vBoard)
                        {
                            var bw = getBoard(w);
                            if(bw != null)
                            {
                                bw.Scale(Key.Add == e.Key || Key.Prior == e.Key || Key.Oem7 == e.Key,
                                        Key.Back == e.Key );
                            }
                        }
                    }
                    else
                    {
                        var bw = getBoard(sender as BoardWindow);
                        if(bw != null)
                            bw.Scale(Key.Add == e.Key || Key.Prior == e.Key || Key.Oem7 == e.Key,
                                    Key.Back == e.Key );
                    }
                    break;

                case Key.D1: case Key.D2: case Key.D3: case Key.D4:
                case Key.D5: case Key.D6: case Key.D7: case Key.D8:
                case Key.NumPad1: case Key.NumPad2: case Key.NumPad3: case Key.NumPad4:
                case Key.NumPad5: case Key.NumPad6: case Key.NumPad7: case Key.NumPad8:
                    // Digit keys 1 to 8 on either row give day indexes 0 to 7, e.g. NumPad3 gives
                    // 2. The D keys come before the NumPad keys in the Key enum, so one comparison
                    // picks the right base; OneDayDisp ignores indexes at or above App.Max1Days.
                    OneDayDisp(e.Key<=Key.D8 ? e.Key-Key.D1 : e.Key-Key.NumPad1);
                    break;

                // Letter keys toggle single boards through Board_PanelDisp; J and K toggle the two
                // _6Hour1 variants.
                case Key.C:
                    Board_PanelDisp(BoardType._3Days, 0);                break;
                case Key.D:
                    Board_PanelDisp(BoardType._7Days);                  break;
                case Key.I:
                    Board_PanelDisp(BoardType._6Hour);                  break;
                case Key.J:
                    Board_PanelDisp(BoardType._6Hour1);                 break;
                case Key.K:
                    Board_PanelDisp(BoardType._6Hour1, 1);             break;
                case Key.L:
                    ListenUpdate();
                    break;
                 case Key.N:
                    Board_PanelDisp(BoardType._Guide);                 break;
                case Key.O:
                    Board_PanelDisp(BoardType._Setup);                 break;

                // Clears transparency on the board that got the key with sync false; with Ctrl
                // every other board gets sync true. SetTransparent skips the main board and
                // anything that is not a visible forecast board.
                case Key.P:
                    var win2 = sender as BoardWindow;
                    // カレントウィンドウ
                    SetTransparent(win2, false);
                    if(Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        foreach(BoardWindow wx in _vBoard)
                        {
                            if(wx!=sender)
                                SetTransparent(wx, true);
                        }
                    }
                    break;

                case Key.Q:
                    Nowcast();
                    break;

                case Key.R:
                    River();
                    break;

                case Key.S:
                    // Toggles speech; turning it off cancels any speech in progress, then every
                    // board is told about the new setting and a two-second tip shows the state.
                    if(WinSetup.VoiceSupport == false)
                        return false;
                    if(App.VTalk.Talk)
                        App.VTalk.SpeakAsyncCancelAll();
                    App.VTalk.Talk = !App.VTalk.Talk;
                    Board_EventVoice(this, new EventArgs());
                    ControlLibrary.MsgBox.PopupTip(sender as Window, App.VTalk.Talk ? "音声:On" : "音声:Off", PlacementMode.Center, 2000, 12);
                    break;

                case Key.V:
                    if(0 < _vBoard.Count)
                        App.AboutDlg(this, SystemParameters.WorkArea);
                    break;

                // Stores the taskbar setting so InitLoaded applies it on the next start.
                case Key.X:
                    ShowInTaskbar = !ShowInTaskbar;
                    Properties.Settings.Default.TaskBarIcon = ShowInTaskbar;
                    break;

                case Key.Y:
                    Alignment();
                    break;

                // Ctrl+Z only records Recovery, which the constructor applies on the next start;
                // plain Z forces a weather reload.
                case Key.Z:
                    // 初期状態
                    if(Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        Properties.Settings.Default.Recovery = (MessageBoxResult.Yes ==
                            ControlLibrary.MsgBox.Show(this, "次回の起動で初期状態にしますか？", Title,
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, ControlLibrary.Win32API.GetPrimaryScreen()));
                    }
                    else
                    // 天気更新
                        TimeUpdate(true);
                    break;

                case Key.Tab:
                    TabSwitch(e);
                    break;

                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// ボードの透過を切り替える
        /// </summary>
        /// <param name="w">
        ///     対象ボード</param>
        /// <param name="sync">
        ///     同期する</param>
        private void SetTransparent(BoardWindow w, bool sync)
        {
            var win = getBoard(w);
            if(win != null && BoardType._Main != win.Type)
                win.Control.Transparent(sync);
        }

        private void ListenUpdate()
        {
            // Reapplies the theme resources, updates the voice listening rules and stores whether
            // listening is active; an open setup board refreshes its listening option.
            ChangeTheme();
            App.VListen.RuleUpdate(true, App.DarkMode);
            Properties.Settings.Default.Listen  = App.VListen.Active;
            
            var win = _vBoard.Find(n=> n.Type == BoardType._Setup);
            if(win!=null && win.Disp)
            {
                WinSetup ctl = win.Control as WinSetup;
                ctl.SetListen();
            }
        }

        /// <summary>
        /// 雨雲レーダー
        /// </summary>
        private void HeavyRain()
        {
            // Minimizes the window before opening the external page.
            WindowState = WindowState.Minimized;
            ControlLibrary.Win32API.Execute(this, "open", "https://tenki.jp/map/");
        }

       /// <summary>
       /// ナウキャスト
       /// </summary>
        private void Nowcast()
        {
            // The map is centred on the coordinates of the stored local code; without a matching
            // GeoList entry nothing opens and the window is not minimized.
            var geo = WebData.GeoList.Find(n => n.Code == Properties.Settings.Default.LocalCode);
            if(geo == null)
                return;

            WindowState = WindowState.Minimized;
            var url = $"https://www.jma.go.jp/bosai/nowc/#zoom:8/lat:{geo.latitude}/lon:{geo.longitude}/colordepth:normal/elements:hrpns";
            ControlLibrary.Win32API.Execute(this, "open", url);
        }

       /// <summary>
       /// キキクル
       /// </summary>
        private void Kikikuru()
        {
            // Same lookup as Nowcast, for a different page.
            var geo = WebData.GeoList.Find(n => n.Code == Properties.Settings.Default.LocalCode);
            if(geo == null)
                return;

            WindowState = WindowState.Minimized;
            var url = $"https://www.jma.go.jp/bosai/risk/#zoom:10/lat:{geo.latitude}/lon:{geo.longitude}/colordepth:normal/elements:land";
            ControlLibrary.Win32API.Execute(this, "open", url);
        }

        /// <summary>
        /// 川の防災情報
        /// </summary>
        private void River()
        {
            // Same lookup as Nowcast, with the coordinates passed as centre latitude and
            // longitude.
            var geo = WebData.GeoList.Find(n => n.Code == Properties.Settings.Default.LocalCode);
            if(geo == null)
                return;

            WindowState = WindowState.Minimized;
            var url = $"https://www.river.go.jp/kawabou/mb/rd?fld=0&zm=10&clat={geo.latitude}&clon={geo.longitude}&mapType=0&viewGrpStg=0&viewRd=1&viewRW=1&viewRiver=1&viewPoint=1&rdtype=xrain&rdnum=1&rdopa=40";
            ControlLibrary.Win32API.Execute(this, "open", url);
        }

        /// <summary>
        /// 今日明日...
        /// </summary>
        /// <param name="day">
        ///     日のインデックス</param>
        private void OneDayDisp(int day)
        {
            // Out-of-range indexes are ignored. An open day board is hidden; a closed one is shown
            // at the work-area centre, e.g. a 1920x1040 work area at 0,0 gives 960,520.
            if(0 > day || App.Max1Days <= day)
                return;

            if(isDisp(BoardType._1Days, day))
            {
                Board_EventDisp(this, new DispEventArgs(BoardType._1Days, false, day, -1, -1, AnimationType.Auto));
            }
            else
            {
                // 表示位置
                var az = SystemParameters.WorkArea;
                double px = az.Left + (az.Width/2);
                double py = az.Top + (az.Height/2);

                Board_EventDisp(this, new DispEventArgs(BoardType._1Days, true, day, (int)px, (int)py ,AnimationType.Auto));
            }
        }

        /// <summary>
        /// Remembers open day boards as a bit mask in the OneDays setting. Hiding sets bit i for
        /// each visible board i before hiding it, so boards 0 and 2 give 5; showing reopens the
        /// boards whose bits are set, or day 0 alone when the mask is 0.
        /// </summary>
        public void OneDaysGroup(bool disp)
        {
            if(disp)
            {
                for(int i=0; i<App.Max1Days; i++)
                {
                    if(0 != ((1<<i)&Properties.Settings.Default.OneDays))
                    {
                        Board_EventDisp(this, new DispEventArgs(BoardType._1Days, disp, i, -1,-1 ,AnimationType.Auto));
                    }
                }
                if(0 == Properties.Settings.Default.OneDays)
                    Board_EventDisp(this, new DispEventArgs(BoardType._1Days, true, 0, -1,-1 ,AnimationType.Auto));
            }
            else
            {
                // Cleared first so the mask holds only the boards open now.
                Properties.Settings.Default.OneDays = 0;
                for(int i=0; i<App.Max1Days; i++)
                {
                    if(isDisp(BoardType._1Days, i))
                    {
                        Properties.Settings.Default.OneDays |= (1<<i);
                        Board_EventDisp(this, new DispEventArgs(BoardType._1Days, disp, i, -1,-1 ,AnimationType.Auto));
                    }
                }
            }
        }

        /// <summary>
        /// メニューの６時間予報を処理
        /// </summary>
        /// <param name="disp">
        ///     表示する</param>
        public void SixHourGroup(bool disp)
        {
            // Same scheme with Type6Hour: 0 means the combined _6Hour board, value 1 means _6Hour1
            // index 0 and value 2 means _6Hour1 index 1. Hiding with both single boards open
            // stores 3, and showing then reopens both.
            if(disp)
            {
                if(0 ==  Properties.Settings.Default.Type6Hour)
                    Board_EventDisp(this, new DispEventArgs(BoardType._6Hour, disp, 0, -1,-1 ,AnimationType.Auto));
                if(0!= (1& Properties.Settings.Default.Type6Hour))
                    Board_EventDisp(this, new DispEventArgs(BoardType._6Hour1, disp, 0, -1,-1 ,AnimationType.Auto));
                if(0!= (2& Properties.Settings.Default.Type6Hour))
                    Board_EventDisp(this, new DispEventArgs(BoardType._6Hour1, disp, 1, -1,-1 ,AnimationType.Auto));
            }
            else
            {
                Properties.Settings.Default.Type6Hour = 0;
                if(isDisp(BoardType._6Hour, 0))
                    Board_EventDisp(this, new DispEventArgs(BoardType._6Hour, disp, 0, -1,-1 ,AnimationType.Auto));
                if(isDisp(BoardType._6Hour1, 0))
                {
                    Properties.Settings.Default.Type6Hour |= 1;
                    Board_EventDisp(this, new DispEventArgs(BoardType._6Hour1, disp, 0, -1,-1 ,AnimationType.Auto));
                }
                if(isDisp(BoardType._6Hour1, 1))
                {
                    Properties.Settings.Default.Type6Hour |= 2;
                    Board_EventDisp(this, new DispEventArgs(BoardType._6Hour1, disp, 1, -1,-1 ,AnimationType.Auto));
                }
            }
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     エリアデータ自動更新時刻の処理 </summary>
        // ------------------------------------------------------------------
        private void reloadTimer_Tick(object sender, EventArgs e)
        {
            // 必要なら気象情報を更新
            TimeUpdate();
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="update">
        ///     強制更新</param>
        private void TimeUpdate(bool update=false)
        {
            // A second call while one is running returns at once.
            if(_TimerActive)
                return;

            _TimerActive = true;

            // 5時間と50分
            bool CheckUpdate()
            {
                // Reloads when the published time is more than 5 hours 50 minutes old, or when
                // forced: data published at 11:00 is reloaded on the first tick after 16:50. The
                // tip appears on the main board.
                if( App.Weather.PublicTime.AddHours(5).AddMinutes(50) < DateTime.Now || update==true)
                {
                    ControlLibrary.MsgBox.PopupTip(MainBoard, "データ更新中....", PlacementMode.Center, 2000, 12);

                    // 気象情報を更新する
                    return LoadLocalWeather();
                }
                return false;
            }

            CheckUpdate();

            // Cleared as soon as CheckUpdate returns, which is before the page load finishes
            // because GetLocalData returns early.
            _TimerActive = false;
        }

        private void SaveData()
        {
            // Each board window stores its own state, then speech and theme settings are copied;
            // callers write the settings out.
            foreach (var win in _vBoard)
            {
                win.SaveData();
            }

            Properties.Settings.Default.Voice   = App.VTalk.Talk;
            Properties.Settings.Default.Talker  = App.VTalk.AvatorNo;
            Properties.Settings.Default.DarkMode= App.DarkMode;
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     システム再起動ハンドラです。</summary>
        // ------------------------------------------------------------------
        async private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            // システム通知を止める
            SystemEvents.SessionEnding -= SystemEvents_SessionEnding;

            // Unsubscribes first so this runs once, then saves board state and the area and local
            // codes.
            SaveData();

            Properties.Settings.Default.SaveSetting(App.AreaCode, App.LocalCode);
        }

        /// <summary>
        /// WebView2破棄後、保存データを破棄する
        /// </summary>
        async private Task CacheDelete()
        {
            // Disposes WebView2, waits for its browser process to exit, then after 300 ms deletes
            // the cache folder created in MainWindow_Loaded. Any exception, including one from the
            // process lookup, ends the method without deleting anything further.
            if(webView2==null)
                return;

            try
            {
                // The process id is read before Dispose, while CoreWebView2 is still available.
                var pid = Convert.ToInt32(webView2.CoreWebView2.BrowserProcessId);
                using (Process webViewProcess = Process.GetProcessById(pid))
                {
                    webView2.Dispose();
                    await webViewProcess.WaitForExitAsync();
                }

                await Task.Delay(300);
                var env = Path.Combine(App.WorkPath, "cache");
                if( Directory.Exists(env) )
                {
                    Directory.Delete(env, true);
                }

            }
            catch(Exception)
            {
            }
        }

        /// -------------------------------------------------------------
        /// <summary>
        ///     ボードがクローズされた </summary>
        // -------------------------------------------------------------
        private void Board_EventClose(object sender, DispEventArgs e)
        {
            // Speech is cancelled only when the closing board is the one that last spoke.
            var ctl = sender as BoardControl;
            if(App.VTalk.Talk && _talking == ctl)
                App.VTalk.SpeakAsyncCancelAll();

            // A main-board close event closes the application unless MainHidden cleared
            // _EnableClose; then this one event is absorbed and the flag restored.
            if(BoardType._Main == e.Type) 
            {
                if(_EnableClose == true)
                {
                    Close();
                }
                else
                    _EnableClose = true;
            }
            else
            {
                // コントロールの位置
                var win = _vBoard.Find(n => n.Type == e.Type && n.Index == ctl.Index);

                // The window with the event's type and the sender's index is closed and removed
                // from _vBoard.
                if (win != null)
                {
                    win.Close();
                    _vBoard.Remove(win);
                }
            }

            // 設定画面がある場合
            if(BoardType._Setup != e.Type)
            {
                // The setup board checkbox is cleared only when no board of that group is still
                // visible, e.g. closing day 2 while day 0 is open leaves the day checkbox ticked.
                var win = _vBoard.Find(n => n.Type == BoardType._Setup);
                if (win != null)
                {
                    if (dispCheck(e.Type) == true)
                        return;

                    WinSetup sw = win.Control as WinSetup;
                    sw.SetCheck(e.Type, false);
                }
            }
        }

        /// <summary>
        /// 指定されたボードの表示状態を返す
        /// </summary>
        /// <param name="type">
        ///     ボード種類</param>
        /// <returns>
        ///     表示:true, 非表示:false</returns>
        public bool dispCheck(BoardType type)
        {
            // Group check: any day board counts for _1Days, any of the three six-hour boards
            // counts for either six-hour type, and other types check index 0 only.
            switch(type)
            {
                case BoardType._1Days:
                    for(int i=0; i<App.Max1Days; i++)
                    {
                        if(isDisp(BoardType._1Days, i))
                            return true;
                    }
                    break;
                case BoardType._6Hour:
                case BoardType._6Hour1:
                    if(isDisp(BoardType._6Hour, 0)==true)
                        return true;
                    if(isDisp(BoardType._6Hour1, 0)==true)
                        return true;
                    if(isDisp(BoardType._6Hour1, 1)==true)
                        return true;
                    break;
                
                default:
                    if(isDisp(type, 0))
                        return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// Stops speech, closes every board window and empties the list; _vBoard[0] no longer
        /// exists afterward.
        /// </summary>
        private void AllClose()
        {
            if(App.VTalk.Talk)
                App.VTalk.SpeakAsyncCancelAll();

            foreach(var win in _vBoard)
            {
                win.Close();
            }
            _vBoard.Clear();
        }

        /// <summary>
        /// しゃべった
        /// </summary>
        /// <param name="sender">
        ///     送信オブジェクト</param>
        /// <param name="e">
        ///     読み上げ引数</param>
        private void Board_EventTalking(object sender, ControlLibrary.TalkingArgs e)
        {
            // Only when speech is on: records the talking board, cancels current speech and reads
            // the new text after 100 ms.
            if(App.VTalk.Talk)
            {
                _talking = sender as BoardControl;
                App.VTalk.SpeakAsyncCancelAll();
                Dispatcher.InvokeAsync(async()=>
                {
                    await Task.Delay(100);
                    App.VTalk.Readaloud(e.Text, true);
                });
            }
        }

        /// <summary>
        /// 天気情報ののち、ツールチップを更新する
        /// </summary>
        private void UpdateTip()
        {
            // The main board tooltip shows the loaded location name.
            MainBoard.Tip = App.Weather.LocalName;
        }

        /// <summary>
        /// デスクトップ、スタートアップにショートカットを作る
        /// </summary>
        /// <param name="sender">
        ///     送信オブジェクト</param>
        /// <param name="e">
        ///     イベント引数</param>
        private void Board_EventShortcut(object sender, EventArgs e)
        {
            // Shift creates a desktop shortcut named after the location, Ctrl registers a startup
            // shortcut and Alt removes it. Each test compares for equality, so any other
            // combination, including two modifiers together, gives -1 and does nothing.
            int action = Keyboard.Modifiers == ModifierKeys.Alt ? 2: (
                        Keyboard.Modifiers == ModifierKeys.Shift ? 0 : (
                        Keyboard.Modifiers == ModifierKeys.Control ? 1 : -1));

            switch(action)
            {
                case 0:
                    OnCreateShortcut(App.Weather.LocalName + ".lnk", Environment.SpecialFolder.DesktopDirectory);
                    break;
                case 1:
                    OnCreateShortcut("WeatherBoard.lnk", Environment.SpecialFolder.Startup);
                    ControlLibrary.MsgBox.Show((Window)null, "スタートアップに登録しました。",
                        Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case 2:
                    OnDelShortcut("WeatherBoard.lnk", Environment.SpecialFolder.Startup);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// ショートカットを作る
        /// </summary>
        void OnCreateShortcut(string ln, Environment.SpecialFolder sf)
        {
            // The shortcut passes the stored area and local codes as /area: and /code: arguments;
            // the description replaces ".lnk", so "X.lnk" becomes "Xの天気". Settings are saved
            // afterward.
            string link = Path.Combine(Environment.GetFolderPath(sf), ln);

            var para = new ControlLibrary.ShortCut.Param()
            {
                description = ln.Replace(".lnk", "の天気")
            };

            para.arguments = "/area:"+Properties.Settings.Default.AreaCode +" /code:"+Properties.Settings.Default.LocalCode;
            ControlLibrary.ShortCut.Create(link, para);

            SaveData();
            Properties.Settings.Default.SaveSetting(Properties.Settings.Default.AreaCode, Properties.Settings.Default.LocalCode);
        }

        void OnDelShortcut(string ln, Environment.SpecialFolder sf)
        {
            string link = Path.Combine(Environment.GetFolderPath(sf), ln);
            // Errors while deleting are ignored; the message appears only after a successful
            // delete.
            if(File.Exists(link) == true )
            {
                try
                {
                    File.Delete(link);
                    ControlLibrary.MsgBox.Show((Window)null, "スタートアップから削除しました。",
                        Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// すでに存在していればそのボードを取得する
        /// </summary>
        /// <param name="e">
        ///     表示イベント引数</param>
        /// <returns>
        ///     既存のボード、なければnull</returns>
        private BoardWindow BoardDisp(DispEventArgs e)
        {
            // Looks up the board by type and index. A show request refreshes its data and shows it
            // without animation; a hide request uses the requested animation. Returns the window
            // even when it is now hidden, and null only when none exists, so callers create a
            // board only on null.
            var win = _vBoard.Find(n => n.Type == e.Type && n.Index == e.Index);
            if (win != null)
            {
                if (e.Disp==true)
                {
                    // 表示すため強制が必要
                    win.Control.OnSetData(App.Weather);

                    win.Animation(true,  AnimationType.None);

                    return win;
                }

                win.Animation(e.Disp, e.Anime);
            }
            return win;
        }

        /// <summary>
        /// Toggles by default; with toggle false the board is always shown.
        /// </summary>
        private void Board_PanelDisp(BoardType type, int day=0, bool toggle=true)
        {
            // パネルの表示・非表示
            bool disp = true;

            if (toggle==true)
            {
                // トグル動作
                disp = (isDisp(type, day) == false);
            }
            Board_EventDisp(this, new DispEventArgs(type, disp, day, -1, -1, AnimationType.Auto));
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     ボード再表示イベント ハンドラです。</summary>
        // ------------------------------------------------------------------
        private void Board_EventDisp(object sender, DispEventArgs e)
        {
            // 表示済みであれば終了する
            var  win = BoardDisp(e);
            // An existing board was shown or hidden by BoardDisp; a hide request for a board that
            // does not exist does nothing.
            if (win != null)
                return;

            if (e.Disp==false)
                return;

            // 新規に表示する・非表示は終了済み
            BoardControl ctl = null;

            // 表示コントロールを生成する
            switch(e.Type)
            {
                // Only the types below are created here; for any other type ctl stays null, no
                // window is made, and only the setup check below runs.
                case BoardType._Setup:
                {
                    WinSetup setup = new WinSetup(App.Weather);
                    setup.EventUpdate       += new EventUpdateHandler(  Board_EventUpdate);
                    setup.EventSetColor     += new EventColorHandler(   Board_EventSetColor);
                    setup.EventVoice        += new EventHandler(        Board_EventVoice);
                    ctl = setup;
                    break;
                }
                case BoardType._1Days:
                    // e.Pos carries the requested position, -1,-1 when none is given.
                    ctl = new Win1Day(App.Weather, e.Index, e.Pos);
                    break;

                case BoardType._3Days:
                    ctl = new Win3Days(App.Weather);
                    break;

                case BoardType._7Days:
                    ctl = new Win7Days(App.Weather);
                    break;

                case BoardType._6Hour:
                {
                    Win6Hour hour = new Win6Hour(App.Weather);
                    hour.EventBoard         += new EventBoardHandler(   Board_6BoardChange);
                    ctl = hour;
                    break;
                }
                case BoardType._6Hour1:
                {
                    // 8:30、5:30など30分区切りの時刻あり
                    Win6HourAlone alone = new Win6HourAlone(App.Weather, e.Index);
                    alone.EventBoard        += new EventBoardHandler(   Board_6BoardChange);
                    ctl = alone;
                    break;
                }
                case BoardType._Guide:
                    ctl = new WinGuide(App.Weather);
                    break;
            }

            if(ctl != null)
            {
                // Every new board reports close, location, display and speech events here; display
                // requests from a board re-enter this method.
                ctl.EventClose          += new EventCloseHandler(   Board_EventClose);
                ctl.EventLocal          += new EventPointHandler(   Board_EventLocal);
                ctl.EventDisp           += new EventDispHandler(    Board_EventDisp);
                ctl.EventTalking        += new ControlLibrary.EventTalkingHandler(Board_EventTalking);

                win = new BoardWindow(ctl, e.Anime);
                win.KeyDown             += new KeyEventHandler(     MainWindow_KeyDown);
                win.EventActive         += new EventHandler(        MainWindow_EventActive);
                win.EventOpacity        += new EventOpacityHandler( MainWindow_EventOpacity);
                win.Owner  = this;
                win.Show();     // visibleをDispで制御

                // Added after Show so the list holds only windows that exist.
                _vBoard.Add(win);
            }

            // 設定画面があるリストにチェックする
            win = _vBoard.Find(n => n.Type == BoardType._Setup);
            // The setup board checkbox for the requested type is ticked, even when no new window
            // was created.
            if (win != null)
            {
                WinSetup sw = win.Control as WinSetup;
                sw.SetCheck(e.Type, true);
            }
        }

        /// <summary>
        /// 設定の色設定を表示する
        /// </summary>
        /// <param name="sender">
        ///     送信オブジェクト</param>
        /// <param name="e">
        ///     位置イベント引数</param>
        private void Board_EventSetColor(object sender, PointEventArgs e)
        {
            if(!(sender is BoardControl))
                return;

            // The color board goes through BoardDisp with a slide, so e.Disp shows or hides an
            // existing one; a new one is created only when none exists.
            BoardWindow win = BoardDisp( new DispEventArgs(BoardType._Color, e.Disp, 0, -1, -1, AnimationType.Slide));
            if (win != null)
                return;

            // 新規に表示する
            WinColor w = new WinColor();
            if(w != null)
            {
                w.EventClose            += new EventCloseHandler(   Board_EventClose);
                w.EventColor            += new EventHandler(        Board_EventColor);

                win = new BoardWindow(w, AnimationType.Auto);
                win.KeyDown             += new KeyEventHandler(     MainWindow_KeyDown);
                win.EventActive         += new EventHandler(        MainWindow_EventActive);
                win.Owner  = this;
                win.Show();     // visibleをDispで制御

                // 表示位置
                win.Position(e.Pos);
                // Positioned at the point the event supplies before joining the board list.
                _vBoard.Add(win);
            }
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     配色設定が変わったので再表示 </summary>
        /// <param name="sender">
        ///     送信オブジェクト</param>
        /// <param name="e">
        ///     表示イベント引数</param>
        // ------------------------------------------------------------------
        private void Board_EventColor(object sender, EventArgs e)
        {
            // Copies the current palette into the settings; the text, background, line, row and
            // combo colors are stored only when dark mode is off. Scroll bars are re-themed and
            // every board is recolored.
            Properties.Settings.Default.MaxTColor = BoardControl.xMaxTColor;
            Properties.Settings.Default.MinTColor = BoardControl.xMinTColor;
            Properties.Settings.Default.WakuColor = BoardControl.xWakuColor;
            Properties.Settings.Default.ActvColor = BoardControl.xActvColor;
            if(!App.DarkMode)
            {
                Properties.Settings.Default.TextColor = BoardControl.xTextColor;
                Properties.Settings.Default.BackColor = BoardControl.xBackColor;
                Properties.Settings.Default.LineColor = BoardControl.xLineColor;
                Properties.Settings.Default.RowBColor = BoardControl.xRowBColor;
                Properties.Settings.Default.ComBColor = BoardControl.xComBColor;
            }

            ControlLibrary.ColorTheme.ScrollTheme(App.DarkMode, BoardControl.xBackColor);

            foreach (BoardWindow b in _vBoard)
            {
                b.Control.SetColor(App.DarkMode);
            }
        }


        // ------------------------------------------------------------------
        /// <summary>
        ///     表示地点変更ハンドラです。</summary>
        // ------------------------------------------------------------------
        private void Board_EventLocal(object sender, PointEventArgs e)
        {
            if(!(sender is BoardControl))
                return;

            // e.Local picks the _Local or _City board.
            BoardType type  = e.Local ? BoardType._Local : BoardType._City;
            BoardWindow win = _vBoard.Find(n => n.Type == type);
            WinLocal ctl;

            AnimationType anime = AnimationType.None;
            if(win!=null)
            {
                ctl = win.Control as WinLocal;

                // Hidden, or asked for at a new position: the board is shown and moved, with no
                // animation for a new position and a slide at the old one. Visible and asked at
                // the same position: it is hidden with a slide, so a second request at the same
                // spot toggles it.
                bool update = win.Visibility != Visibility.Visible || win.OldPos != e.Pos;
                if (win.OldPos == e.Pos)
                    anime = AnimationType.Slide;
                win.Animation(update, anime);
                if (update == true)
                {
                    ctl.DispOn();
                    win.Position(e.Pos);
                }

                // 表示されているとき 地域非表示
                if(e.Local)
                {
                    // Opening the _Local board also hides the _City board with the same animation.
                    win = _vBoard.Find(n => n.Type == BoardType._City);
                    if (win != null)
                    {
                        win.Animation(false, anime);
                    }
                }
                return;
            }

            // 新規に表示する
            ctl = new WinLocal(App.Weather, e.Local);
            if(ctl != null)
            {
                ctl.EventClose          += new EventCloseHandler(   Board_EventClose);
                ctl.EventUpdate         += new EventUpdateHandler(  Board_EventUpdate);
                ctl.EventLocal          += new EventPointHandler(   Board_EventLocal);

                win = new BoardWindow(ctl, AnimationType.Auto);
                win.KeyDown             += new KeyEventHandler(    MainWindow_KeyDown);
                win.EventActive         += new EventHandler(       MainWindow_EventActive);
                win.Owner  = this;
                win.Show();     // visibleをDispで制御

                // 表示位置
                win.Position(e.Pos);
                _vBoard.Add(win);
            }
        }

        /// <summary>
        /// ６時間予報の切り替えで一枚ものをクローズする
        /// </summary>
        /// <param name="type">
        ///     ボード種類</param>
        /// <param name="index">
        ///     ボードインデックス</param>
        private void BoardClose(BoardType type, int index=0)
        {
            // SaveDisp(false) runs before closing so the board is stored as closed.
            BoardWindow win = _vBoard.Find(n => n.Type == type && n.Index == index);
            if (win != null)
            {
                win.Control.SaveDisp(false);
                win.Close();
                _vBoard.Remove(win);
            }
        }

        /// ------------------------------------------------------------------
        /// <summary>
        ///     ６時間予報ボード種類切り替え </summary>
        /// <param name="sender">
        ///     送信オブジェクト</param>
        /// <param name="e">
        ///     更新情報</param>
        // ------------------------------------------------------------------
        private void Board_6BoardChange(object sender, DispEventArgs e)
        {
            // Keeps one six-hour style open: choosing _6Hour closes both single boards, choosing
            // _6Hour1 closes the combined board and the other single, e.g. index 1 closes index 0.
            if(BoardType._6Hour == e.Type)
            {
                BoardClose(BoardType._6Hour1, 0);
                BoardClose(BoardType._6Hour1, 1);
                Board_EventDisp(this, new DispEventArgs(e.Type, true, 0,-1,-1, AnimationType.Auto));
            }
            if(BoardType._6Hour1 == e.Type)
            {
                BoardClose(BoardType._6Hour);
                BoardClose(BoardType._6Hour1, e.Index==0 ? 1 : 0);
                Board_EventDisp(this, new DispEventArgs(e.Type, true, e.Index,-1,-1, AnimationType.Auto));
            }
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     地域・地点選択 ハンドラです。</summary>
        // ------------------------------------------------------------------
        private void Board_EventUpdate(object sender, UpdateEventArgs e)
        {
            // Area change: stores the code, reloads the place list with an empty local code, and
            // syncs the lists in the other selection boards depending on which board sent the
            // event.
            var w = sender as BoardControl;
            if(e.Area)
            {
                Properties.Settings.Default.AreaCode = e.Code;
                App.Weather.LoadPlace(e.Code, "", new Func<bool>(LoadLocalWeather));

                switch(w.Type)
                {
                    case BoardType._Setup:
                       (sender as WinSetup).Update(App.Weather.PlaceList, "");

                        // From the setup board: the local board selects the chosen index and the
                        // city board gets the new list.
                        var win =_vBoard.Find(n=> n.Type == BoardType._Local);
                        if(win != null)
                        {
                            (win.Control as WinLocal).Select(e.Index);
                        }

                        win = _vBoard.Find(n => n.Type == BoardType._City);
                        if(win!=null)
                        {
                            (win.Control as WinLocal).Update(App.Weather.PlaceList, "");
                        }
                        break;

                    case BoardType._Local:
                        win = _vBoard.Find(n => n.Type == BoardType._City);
                        if(win!=null)
                        {
                            (win.Control as WinLocal).Update(App.Weather.PlaceList, "");
                        }

                        win = _vBoard.Find(n=> n.Type == BoardType._Setup);
                        if(win != null)
                        {
                            WinSetup ctl = win.Control as WinSetup;
                            ctl.Select(e);

                            ctl.Update(App.Weather.PlaceList, "");
                        }
                        break;
                }
            }
            else
            {
                // Local change: stores the code, fetches the forecast, and updates the list in the
                // other selection board.
                Properties.Settings.Default.LocalCode = e.Code;
                GetLocalData(e.Code);

                switch(w.Type)
                {
                    case BoardType._Setup:
                    {
                        var win = _vBoard.Find(n => n.Type == BoardType._City);
                        if(win != null)
                        {
                            WinLocal ctl = win.Control as WinLocal;
                            ctl.Update(App.Weather.PlaceList, e.Code);
                        }
                        break;
                    }

                    case BoardType._City:
                    {
                        var win = _vBoard.Find(n=> n.Type == BoardType._Setup);
                        if(win != null)
                        {
                            WinSetup ctl = win.Control as WinSetup;
                            ctl.Update(App.Weather.PlaceList, e.Code);
                        }
                        break;
                    }
                }
            }
        }

        private void Board_EventVoice(object sender, EventArgs e)
        {
            // Every board refreshes its speech-related state.
            foreach(var b in _vBoard)
            {
                b.Control.OnVoiceSetting();
            }
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     トグルで強制アクティブ </summary>
        /// <param name="type">
        ///     ボード種類</param>
        /// <param name="index">
        ///     今日明日...</param>
        /// -----------------------------------------------------------------
        private void SetActive(BoardType type, int index=0)
        {
            // Activates an existing board of the given type and index; nothing happens when none
            // exists.
            var win = _vBoard.Find(n => n.Type == type && n.Index == index);
            if(win != null)
            {
                Board_EventActive(win.Control);
                win.Activate();
            }
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     MainWindow Active ハンドラです。</summary>
        // ------------------------------------------------------------------
        private void MainWindow_Active(object sender, EventArgs e)
        {
            // A visible main board takes the highlight; otherwise the current active board's frame
            // is redrawn.
            if(Visibility.Visible == MainBoard.Visibility)
                Board_EventActive(MainBoard);
            else
                ActiveFrame(_active);
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     ボードActive ハンドラです。</summary>
        // ------------------------------------------------------------------
        private void MainWindow_EventActive(object sender, EventArgs e)
        {
            BoardWindow win = sender as BoardWindow;
            if(win==null)
                return;

            Board_EventActive(win.Control);
        }

        /// <summary>
        /// Moves the highlight: the previous board loses its shadow and gets the inactive frame
        /// color, and the active frame is redrawn even when the board has not changed.
        /// </summary>
        private void Board_EventActive(BoardControl panel)
        {
            //---- parent border change
            if(panel != null)
            {
                // 現在表示中のコントロールと異なるとき
                if(panel != _active)
                {
                    if(_active != null)
                    {
                        // ひとつ前のコントロールからActive解除
                        _active.Effect = null;

                        // 前のコントロールをInactive枠にする
                        _active.FrameColor(new SolidColorBrush(BoardControl.xWakuColor));
                    }
                    _active	= panel;
                }
            }
            ActiveFrame(_active);
        }

        /// <summary>
        /// アクティブ枠を表示する
        /// </summary>
        /// <param name="uie">
        ///     対象コントロール</param>
        private void ActiveFrame(BoardControl uie)
        {
            if(uie != null)
            {
                // A drop shadow with zero depth acts as a glow around the board in the active
                // color.
                DropShadowEffect effect = new DropShadowEffect();
                effect.Color        = BoardControl.xActvColor;
                effect.BlurRadius   = 12.3;
                effect.ShadowDepth  = 0.0;
                effect.Direction    = 327.9;
                uie.Effect = effect;

                // ウィンドウ枠をActive色にする
                uie.FrameColor(new SolidColorBrush(BoardControl.xActvColor));
            }
        }

        /// <summary>
        /// ウィンドウの非アクティブのときの枠色
        /// </summary>
        /// <param name="active">
        ///     アクティブ</param>
        public void FrameColor(bool active)
        {
            // The main board window is topmost only while active is true.
            if(_active == null)
                return;

            if(active == true)
            {
                ActiveFrame(_active);
            }
            else
            {
                _active.Effect = null;

                // 非アクティブ枠色にする
                _active.FrameColor(new SolidColorBrush(BoardControl.xWakuColor));
            }
            
            // どちらでもメインウィンドウを最前面にする
            if(0 < _vBoard.Count)
                _vBoard[0].Topmost = active;
        }

        /// <summary>
        /// シフトキーに応じて、前後に次のボードをアクティブする
        /// </summary>
        /// <param name="shift">
        ///     前に戻る</param>
        private void NextActive(bool shift)
        {
            // カレントポインタ
            int index =_vBoard.FindIndex(i => i.IsActive == true);
            // No active window means nothing happens.
            if(index<0)
                return;

            // Wraps around: with 4 boards, moving back from index 0 gives 3 and moving forward
            // from 3 gives 0.
            int nex, count = _vBoard.Count;
            if(shift)
            {
                nex = index - 1;
                if(nex < 0)
                    nex = count - 1;
            }
            else
            {
                nex = index + 1;
                if(count <= nex)
                    nex = 0;
            }

            // 非表示のメインウィンドウを表示して前面に出す
            if(0 == nex && Visibility.Visible != _vBoard[0].Visibility)
            {
                // A hidden main board is made visible when it is the target.
                _vBoard[0].Visibility = Visibility.Visible;
            }

            _vBoard[nex].Control.Active();
        }

        /// <summary>
        /// Tabキーでボードを切り替える
        /// </summary>
        /// <param name="arg">
        ///     キーイベント引数</param>
        private void TabSwitch(KeyEventArgs arg)
        {
            if(_active == null)
                return;

            // Ctrl+Tab always cycles, with Shift going backward; plain Tab cycles only from
            // forecast boards.
            bool ctrl  = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            if(ctrl)
            {
                NextActive(shift);
                return;
            }

            switch(_active.Type)
            {
                case BoardType._Setup:
                case BoardType._Color:
                case BoardType._Local:
                case BoardType._City:
                case BoardType._Guide:
                    return;
            }

            NextActive(shift);
            arg.Handled = true;
        }

        public void ChangeTheme()
        {
            // テーマ適用
            ResourceDictionary rsDic = Application.Current.Resources;

            // Replaces the shared BackBrush and TextBrush resources with the current palette, then
            // re-themes scroll bars, buttons and list views.
            rsDic["BackBrush"]      = new SolidColorBrush(BoardControl.xBackColor);
            rsDic["TextBrush"]      = new SolidColorBrush(BoardControl.xTextColor);

            ControlLibrary.ColorTheme.ScrollTheme(App.DarkMode, BoardControl.xBackColor);
            ControlLibrary.ColorTheme.ButtonTheme(App.DarkMode, BoardControl.xBackColor, BoardControl.xTextColor);
            ControlLibrary.ColorTheme.ListViewTheme(App.DarkMode, BoardControl.xBackColor, BoardControl.xTextColor,
                BoardControl.xRowBColor, BoardControl.xLineColor);
        }

        public void ChangeTheme(bool dark)
        {
            // Switches the palette, recolors every board, stores App.DarkMode and reapplies the
            // resources; a newly built tray menu replaces the old one.
            BoardControl.ChangeTheme(dark);
            foreach(var win in _vBoard)
            {
                win.Control.SetColor(dark);
            }
            App.DarkMode = dark;

            ChangeTheme();
            _notify.ContextMenu = TrayMenu();
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     システムトレイメニューを作る</summary>
        /// <returns>
        ///     ContextMenuインスタンス</returns>
        // ------------------------------------------------------------------
        private ContextMenu TrayMenu()
        {
            // The Name values set here are what getMenuType and Tray_MenuOpening match; Opened
            // refreshes the check marks.
            var cm = new ContextMenu();
            cm.Opened += Tray_MenuOpening;

            // メインボード
            var mm = new MenuItem();
            mm.Header = "メインボード(_M)";
            mm.Name   = "_Main";

            mm.Click += new RoutedEventHandler(Tray_Main_Click);
            cm.Items.Add(mm);

            // １日間予報
            mm = new MenuItem();
            mm.Header = "１日間予報(_1)";
            mm.Name   = "_1Days";

            mm.Click += new RoutedEventHandler(Tray_WeatherBoard);
            cm.Items.Add(mm);

            // ３日間予報
            mm = new MenuItem();
            mm.Header = "３日間予報(_3)";
            mm.Name   = "_3Days";

            mm.Click += new RoutedEventHandler(Tray_WeatherBoard);
            cm.Items.Add(mm);

            // ７日間予報
            mm = new MenuItem();
            mm.Header = "７日間予報(_7)";
            mm.Name   = "_7Days";

            mm.Click += new RoutedEventHandler(Tray_WeatherBoard);
            cm.Items.Add(mm);

            // ６時間予報
            mm = new MenuItem();
            mm.Header = "６時間予報(_6)";
            mm.Name   = "_6Hour";

            mm.Click += new RoutedEventHandler(Tray_WeatherBoard);
            cm.Items.Add(mm);

            // 天気状況
            mm = new MenuItem();
            mm.Header = "天気状況(_G)";
            mm.Name   = "_Guide";

            mm.Click += new RoutedEventHandler(Tray_WeatherBoard);
            cm.Items.Add(mm);

            // 雨雲レーダー
            mm = new MenuItem();
            mm.Header = "雨雲レーダー(_A)";
            mm.Name   = "_Rain";

            mm.Click += new RoutedEventHandler(Tray_Rain_Click);
            cm.Items.Add(mm);

            // ナウキャスト
            mm = new MenuItem();
            mm.Header = "ナウキャスト(_N)";
            mm.Name   = "_Nowc";

            mm.Click += new RoutedEventHandler(Tray_Nowc_Click);
            cm.Items.Add(mm);

            // キキクル
            mm = new MenuItem();
            mm.Header = "キキクル(_K)";
            mm.Name   = "_Kiki";

            mm.Click += new RoutedEventHandler(Tray_Kikikuru_Click);
            cm.Items.Add(mm);
            // 川の防災情報
            mm = new MenuItem();
            mm.Header = "川の防災情報(_R)";
            mm.Name   = "_River";

            mm.Click += new RoutedEventHandler(Tray_River_Click);
            cm.Items.Add(mm);


            cm.Items.Add(new Separator());

            // 終了
            mm              = new MenuItem();
            mm.Header       = "終了(_E)";
            mm.Click       += new RoutedEventHandler(Tray_Exit_Click);

            // The exit item has no Name and shows the "Close" image resource at 16x16.
            var im           =new Image();
            im.Source       = this.FindResource("Close") as System.Windows.Media.Imaging.BitmapImage;
            im.Width        = im.Height = 16;
            mm.Icon         = im;

            cm.Items.Add(mm);

            return cm;
        }

        /// <summary>
        /// Ctrlキー押しながらメインウィンドウを透かしたときすべてを透かす
        /// </summary>
        /// <param name="sender">
        ///     送信オブジェクト</param>
        /// <param name="e">
        ///     透明度引数</param>
        private void MainWindow_EventOpacity(object sender, OpacityArgs e)
        {
            // Only with Ctrl: every other visible forecast board with Trans set takes the same
            // opacity, and the main board is left as is.
            if(Keyboard.Modifiers != ModifierKeys.Control)
                return;

            foreach(var win in _vBoard)
            {
                var bw = getBoard(win);
                if(bw!=null)
                {
                    if(bw!=sender && win.Control.Trans && BoardType._Main != win.Type)
                    {
                        win.Control.SetOpacity(e.Opacity);
                    }
                }
            }
        }
        private BoardWindow getBoard(BoardWindow win)
        {
            // Returns the window for visible forecast boards and null for hidden ones and for
            // setup, color and location boards.
            if(win == null || !win.Disp)
                return null;

            switch(win.Type)
            {
                case BoardType._Main:
                case BoardType._1Days:
                case BoardType._3Days:
                case BoardType._7Days:
                case BoardType._6Hour:
                case BoardType._6Hour1:
                case BoardType._Guide:
                    return win;
            }
            return null;
        }

        // ------------------------------------------------------------------
        /// <summary>
        ///     子ボードの表示・非表示検索 </summary>
        /// <param name="type">
        ///     ボードID</param>
        /// <param name="index">
        ///     ボードインデックス</param>
        /// <returns>
        ///     指定されたボードの表示:true, 非表示:false</returns>
        // ------------------------------------------------------------------
        public bool isDisp(BoardType type, int index = 0)
        {
            // False when no window of that type and index exists, otherwise its Disp state.
            var win = _vBoard.Find(n => n.Type == type && n.Index == index);
            if (win == null )
                return false;

            return win.Disp;
        }
    }
}
