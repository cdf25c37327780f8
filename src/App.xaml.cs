/*
 * Starts the weather board and holds the static state that the other windows read: display
 * strings, the region codes, the downloaded weather data, the color list, the dark-mode flag and
 * the speech engines. Startup runs in a fixed order. It moves an old-named data folder, reads the
 * /area: and /code: arguments, and stops if another instance for the same region pair is running
 * or WebView2 is unavailable. It then loads settings, sets up speech, downloads the region list,
 * checks the region and finally shows MainWindow. Recognized speech is routed to MainWindow, and
 * exit releases what startup acquired.
 */
using ControlLibrary;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WeatherBoard
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        private const string _Title = "お天気ぼーど";
        public static string Title { get { return _Title; } }
        private const string noVALUE = "---";
        public static string NO_VALUE { get { return noVALUE; } }
        private const string maxTEMP = "最高気温 ";
        public static string MAXTEMP { get { return maxTEMP;} }
        private const string minTEMP = "最低気温 ";
        public static string MINTEMP { get { return minTEMP; } }
        private const string tempERA = "℃";
        public static string TEMPERA { get { return tempERA; } }
        private const string rainPAR = "降水確率 ";
        public static string RAINPAR { get { return rainPAR; } }
        private const string perCENT = "％";
        public static string PERCENT { get { return perCENT; } }
        private CurrentApp _currentApp = new CurrentApp();
        public static List<ColorData> ColorList { get; private set; } = new List<ColorData>();
        public static VoiceManager VListen { get; private set; } = new VoiceManager();
        public static SapiTalk? VTalk { get; private set; } = new SapiTalk();
        public static Dictionary<int, SapiTalk.TalkInfo>? vTalkList { get; private set; }
        public static bool Voice { get { return VTalk.Talk; } }
        public static bool DarkMode { get; set; } = false;
        /// <summary>
        /// Hours 17 to 23 and 0 to 2 give 今夜, and all other hours give 今日. At 18:00 and at 01:00 it
        /// returns 今夜; at 03:00 it returns 今日.
        /// </summary>
        public static string ToDay { get { return 17 <= DateTime.Now.Hour || DateTime.Now.Hour < 3 ? "今夜" : "今日"; } }
        private const string dayWeather0 = "今日の天気";
        private const string dayWeather1 = "明日の天気";
        private const string dayWeather2 = "明後日の天気";
        private const string wConditions = "天気状況";
        private const string weekWeather = "週間の天気";
        private const string darkModeOn = "ダークモード";
        private const string darkModeOff = "ダークモード解除";
        private const string rainRadar = "雨雲レーダー";
        private const string riverCast = "川の状況";
        private const string nowCast = "ナウキャスト";
        private const string kikiKuru = "キキクル";
        private const string mainPanel = "パネル";
        private const string closeCommd = "閉じる";
        private const string finalCommd = "終了";
        public const int Max1Days = 8;
        public static string WorkPath { get; private set; } = string.Empty;
        public static string AreaCode { get; private set; } = string.Empty;
        public static string LocalCode { get; private set; } = string.Empty;
        public static WeatherData Weather { get; private set; } = new WeatherData();
        public static VersionInfo VerInfo { get; private set; } = new VersionInfo(System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// Each early return calls Shutdown before MainWindow exists, so a failed check ends the
        /// process without showing any window.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            // Per-monitor DPI awareness is set before base.OnStartup, ahead of any window
            // creation.
            Win32API.SetProcessDpiAwarenessContext(Win32API.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2);
            base.OnStartup(e);
            // Shift_JIS (the holiday calendar page) needs the code-page encodings registered.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            // 入れ替え 2018.10.28
            try
            {
                // If a folder with the old name exists under LocalApplicationData, it is moved to
                // the new name, its XML file is renamed, and a Startup-folder shortcut with the
                // old name is moved too. Any exception in these steps is swallowed, so startup
                // continues either way.
                var oldName = "WeatherBord";
                var newName = "WeatherBoard";
                string OldPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "MelvoLia\\" + oldName);
                if (Directory.Exists(OldPath))
                {
                    var NewPath = OldPath.Replace(oldName, newName);
                    Directory.Move(OldPath, NewPath);

                    string File1 = Path.Combine(NewPath, oldName + ".xml");
                    var File2 = Path.Combine(NewPath, newName + ".xml");
                    File.Move(File1, File2);

                    // ショートカットのリンク更新。
                    File1 = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup), oldName + ".lnk");
                    if (File.Exists(File1))
                    {
                        File2 = File1.Replace(oldName + ".lnk", newName + ".lnk");
                        ShortCut.Move(File1, File2);
                    }
                }
            }
            catch { }

            WorkPath = AssemblyData.GetFilePath(Assembly.GetExecutingAssembly(),"");

            // With no default proxy, WebRequest-based calls do not go through a system proxy.
            WebRequest.DefaultWebProxy = null;
            string appKey;

            // コマンドパラメータ処理
            foreach (string arg in e.Args)
            {
                // The whole argument is lowercased and every dash becomes a slash, so
                // "-AREA:130000" turns into "/area:130000". Then the six characters of the key are
                // skipped, which leaves "130000". Dashes inside the value are replaced as well.
                string cmd = arg.ToLower().Replace("-", "/");
                int pos = cmd.IndexOf("/area:");
                if (0 <= pos)
                    AreaCode = cmd.Substring(pos + 6).Trim();
                pos = cmd.IndexOf("/code:");
                if (0 <= pos)
                    LocalCode = cmd.Substring(pos + 6).Trim();
            }

            // 二重起動防止
            appKey = "WeatherBord_GALRERO"+ AreaCode+"_"+LocalCode;
            // The lock key includes both codes, so separate instances may run for different region
            // pairs, but only one per pair.
            if (_currentApp.CheckCurrent(appKey) == false)
            {
                App.Current.Shutdown();
                return;
            }

            // Paired with DllFree in OnExit.
            ColorTheme.DllHook();
            // Webview2 check
            if(false == await WebView2Check())
            {
                App.Current.Shutdown();
                return;
            }


            // ファイルからの設定読み込み
            WeatherBoard.Properties.Settings.Default.LoadSetting(AreaCode, LocalCode);

            if (VTalk.Enable)
            {
                // Speech recognition is set up only when at least one talker is returned. The
                // trigger numbers in this table decide the routing in VListen_EventRecognition.
                vTalkList = VTalk.Talkers("411", WeatherBoard.Properties.Settings.Default.Talker);
                WinSetup.VoiceSupport = 0 < vTalkList.Count;
                if (WinSetup.VoiceSupport)
                {
                    VTalk.Talk = WeatherBoard.Properties.Settings.Default.Voice;
                    List<VoiceTable> vtbl = new() {
                        new VoiceTable() { Voice = App.dayWeather0, CmdNo = (int)Triggers.DayWeather0 },
                        new VoiceTable() { Voice = App.dayWeather1, CmdNo = (int)Triggers.DayWeather1 },
                        new VoiceTable() { Voice = App.dayWeather2, CmdNo = (int)Triggers.DayWeather2 },
                        new VoiceTable() { Voice = App.wConditions, CmdNo = (int)Triggers.WConditions },
                        new VoiceTable() { Voice= App.weekWeather, CmdNo = (int)Triggers.WeekWeather },
                        new VoiceTable() { Voice = App.darkModeOn, CmdNo = (int)Triggers.DarkMode },
                        new VoiceTable() { Voice = App.darkModeOff, CmdNo = (int)Triggers.DarkModeOff },
                        new VoiceTable() { Voice = App.rainRadar, CmdNo = (int)Triggers.RainRadar },
                        new VoiceTable() { Voice = App.riverCast, CmdNo = (int)Triggers.RiverCast },
                        new VoiceTable() { Voice = App.nowCast, CmdNo = (int)Triggers.NowCast },
                        new VoiceTable() { Voice = App.kikiKuru, CmdNo = (int)Triggers.KikiKuru },
                        new VoiceTable() { Voice = App.mainPanel, CmdNo = (int)Triggers.Main },
                        new VoiceTable() { Voice = App.closeCommd, CmdNo = (int)Triggers.Close },
                        new VoiceTable() { Voice= App.finalCommd, CmdNo = (int)Triggers.Exit } };
                    // The recognition handler is attached only if initialization succeeds;
                    // otherwise spoken commands are silently unavailable.
                    if (VListen.Initialize("411", WeatherBoard.Properties.Settings.Default.Listen, vtbl))
                    {
                        // 音声認識イベント
                        VListen.EventRecognition += VListen_EventRecognition;
                    }
                }
            }


            // データ取得
            WebData wd = new WebData();
            // Blocks until the region list is downloaded, because CheckRegion below searches
            // Weather.RegionCode.
            Task.Run(async () => { Weather = await wd.GetRegionList(Weather); }).Wait();
            if(Weather.IsError)
            {
                MsgBox.Show(null, "ネットワークからデータの取得に失敗しました\nしばらくしてから起動してください", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                App.Current.Shutdown();
                return;
            }


            // The argument codes are stored in settings only if they match a known region.
            // Otherwise both are cleared, so an unknown pair never reaches the settings.
            if (CheckRegion(AreaCode, LocalCode))
            {
                WeatherBoard.Properties.Settings.Default.AreaCode = AreaCode;
                WeatherBoard.Properties.Settings.Default.LocalCode = LocalCode;
            }
            else
            {
                LocalCode = AreaCode = string.Empty;
            }


            // 引数を考慮する必要があるため、ここですべての color リストを追加する方が効率がよいと考えた。
            var list = typeof(Colors).GetProperties();
            // Every public static property of Colors is read by reflection and stored with its
            // property name.
            foreach (var plist in list)
            {
                Color? color = (Color?)plist.GetValue(null, null);
                if (null == color) continue;
                ColorList.Add(new ColorData((Color)color, plist.Name));
            }
            DarkMode = WeatherBoard.Properties.Settings.Default.DarkMode;

            // メイン画面表示
            MainWindow window = new MainWindow();
            window.Show();
        }

        /// <summary>
        /// Releases the single-instance lock taken in OnStartup and undoes ColorTheme.DllHook.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            _currentApp.Close();
            ColorTheme.DllFree();

            base.OnExit(e);
        }

        /// <summary>
        /// A match needs a 6-character area code that is present in Weather.RegionCode and a
        /// 7-character local code in that area's v list. Empty codes, such as when no argument was
        /// given, fail the length test and return false.
        /// </summary>
        private bool CheckRegion(string area, string code)
        {
            if (6 == area.Length && 7 == code.Length)
            {
                var data = Weather.RegionCode.Find(n => n.code == area);
                if (null != data)
                    if (null != (data.v.Find(n => n.code == code)))
                        return true;
            }
            return false;
        }

        /// <summary>
        /// Values below 50 are spoken answers (MainWindow.OnSpeeking); 50 and above are window
        /// commands (MainWindow.OnCommand).
        /// </summary>
        enum Triggers
        {
            DayWeather0 = 10,
            DayWeather1 = 11,
            DayWeather2 = 12,
            WConditions = 30,
            WeekWeather = 50,
            DarkMode = 100,
            DarkModeOff = 101,
            RainRadar = 102,
            RiverCast = 103,
            NowCast = 104,
            KikiKuru = 105,
            Main = 106,
            Close = 500,
            Exit = 999
        }

        /// <summary>
        /// SearchCmd maps the recognized text to a trigger number. Zero or less means no match:
        /// nothing runs, but the text is still shown in the popup.
        /// </summary>
        private void VListen_EventRecognition(object sender, ListenArgs e)
        {
            int cmd = VListen.SearchCmd(e.Text);
            var mWin = Application.Current.MainWindow as MainWindow;
            string str = e.Text;
            if (mWin != null && 0 < cmd)
            {
                // For example, 11 (DayWeather1) is spoken, while 102 (RainRadar) is run as a
                // command. When speech output is off, the popup adds a note saying so.
                if (cmd < 50)
                {
                    mWin.OnSpeeking(cmd);
                    if (false == VTalk.Talk)
                        str += "\n音声はOffです。";
                }
                else
                {
                    mWin.OnCommand(cmd);
                }
            }
            if (mWin != null)
                MsgBox.PopupTip(mWin.ActiveCtrl, str, System.Windows.Controls.Primitives.PlacementMode.Center, 2000, 12);
        }

        /// <summary>
        /// The main window's frame color follows whether the application is active; App_Deactivated
        /// passes false.
        /// </summary>
        private void App_Activated(object sender, EventArgs e)
        {
            var window = Application.Current.MainWindow as MainWindow;
            if(window != null)
                window.FrameColor(true);
        }

        private void App_Deactivated(object sender, EventArgs e)
        {
            var window = Application.Current.MainWindow as MainWindow;
            if(window != null)
                window.FrameColor(false);
        }

        /// <summary>
        /// First asks WebView2 for an installed runtime version; a missing runtime exception leaves
        /// result false. If that fails, it checks installation separately and runs the setup from
        /// WorkPath only when WebView2 is reported not installed.
        /// </summary>
        private async Task<bool> WebView2Check()
        {
            bool result = false;
            try
            {
                result = !string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString());
             }
            catch (WebView2RuntimeNotFoundException)
            {
            }
            if (!result)
            {
                if (!Browser.IsWebView2Installed())
                {
                    result = await Browser.WebView2Setup(WorkPath);
                }
                else
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Fills VerInfo with the title, version, icon and current dark-mode flag, then shows the
        /// version dialog modally, centered over rect.
        /// </summary>
        public static void AboutDlg(Window owner, Rect rect)
        {
            var mWin = Application.Current.MainWindow as MainWindow;
            mWin?.ChangeTheme();
            VerInfo.Title = $"{App.Title} Version {App.VerInfo.VersionStr}";
            VerInfo.VectorUrl = "https://www.vector.co.jp/soft/winnt/edu/se513056.html";
            VerInfo.Copyright = $"Copyright 2016-2026.";
            VerInfo.IconImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Weather.ico"));
            VerInfo.DarkMode = App.DarkMode;
            var dlg = new VersionDlg(VerInfo);
            dlg.Owner = owner;
            dlg.WindowStartupLocation = WindowStartupLocation.Manual;
            // Centering: with rect.Left 100, rect.Width 800 and a dialog width of 400, Left
            // becomes 100 + (800 - 400) / 2 = 300.
            dlg.Left = rect.Left + (rect.Width - dlg.Width) / 2;
            dlg.Top = rect.Top + (rect.Height - dlg.Height) / 2;
            dlg.ShowDialog();
        }
    }
}
