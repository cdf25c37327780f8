/*
 * Speech recognition over a fixed list of words taken from VoiceTable rows. Initialize picks an
 * installed recognizer for a language, loads the words as a grammar and starts listening if asked.
 * Recognized words at or above the confidence threshold are posted to the UI thread through
 * EventRecognition, and SearchCmd maps a word to its command number. SetState and RuleUpdate
 * switch listening on and off; RuleUpdate also shows a short popup with the state. Initialize has
 * to run first, on the UI thread, because it captures that thread's dispatcher. The threshold is
 * saved to and loaded from XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Speech.Recognition;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;

namespace ControlLibrary
{
    public delegate void EventRecognitionHandler(object sender, ListenArgs e);

    /// <summary>音声認識</summary>
    public class VoiceManager
    {
        /// <summary>
        /// Null until Initialize succeeds, and set back to null when it fails.
        /// </summary>
        private SpeechRecognitionEngine _engine;
        private CultureInfo _culture;
        private Dispatcher _dispatcher;
        private List<VoiceTable> _table = new List<VoiceTable>();
        /// <summary>
        /// Results whose confidence is below this value are dropped; LoadData keeps it within 0 to
        /// 1.
        /// </summary>
        private double _confidence = 0.6;
        /// <summary>
        /// The state popup now on screen, so that a new one can close it first.
        /// </summary>
        private Window _popup;

        /// <summary>認識した言葉 (UI スレッドで通知)</summary>
        public event EventRecognitionHandler EventRecognition;

        /// <summary>音声認識が使える (Initialize 成功)</summary>
        public bool Enable { get; private set; }

        /// <summary>認識中</summary>
        public bool Active { get; private set; }

        /// <summary>
        /// 言語 (LCID の16進文字列、"411" = ja-JP) の認識エンジンを作り、table の言葉を聞き取れるようにする。
        /// listen なら認識を始める。認識エンジンやマイクがなければ false。
        /// </summary>
        public bool Initialize(string lcidHex, bool listen, List<VoiceTable> table)
        {
            // A null table becomes empty, so SearchCmd and LoadGrammar never see null.
            _table = table ?? new List<VoiceTable>();
            // The dispatcher of the calling thread is captured; recognition events are later
            // posted to it.
            _dispatcher = Dispatcher.CurrentDispatcher;
            // Both flags are cleared first, so any failure below leaves Enable false.
            Enable = Active = false;
            try
            {
                // "411" parses to 1041; text that is not hex throws and is handled by the catch
                // below, which makes the result false.
                int lcid = int.Parse(lcidHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                RecognizerInfo info = SpeechRecognitionEngine.InstalledRecognizers().FirstOrDefault(n => n.Culture.LCID == lcid);
                if (info == null)
                {
                    return false;
                }
                _culture = info.Culture;
                _engine = new SpeechRecognitionEngine(info);
                // The grammar is loaded before the input is set and before recognition starts, so
                // listening begins with the current words.
                LoadGrammar();
                // Throws when there is no audio input device, which ends up as a false result.
                _engine.SetInputToDefaultAudioDevice();
                _engine.SpeechRecognized += Engine_SpeechRecognized;
                if (listen)
                {
                    _engine.RecognizeAsync(RecognizeMode.Multiple);
                    Active = true;
                }
                // Enable becomes true only after every step above has succeeded.
                Enable = true;
            }
            catch
            {
                try
                {
                    _engine?.Dispose();
                }
                catch
                {
                }
                _engine = null;
                Active = false;
            }
            return Enable;
        }

        /// <summary>言葉に対応するコマンド番号 (なければ 0)</summary>
        public int SearchCmd(string text)
        {
            // Needs an exact match; the first matching row wins, and 0 stands for "no command".
            VoiceTable hit = _table.Find(n => n.Voice == text);
            return hit == null ? 0 : hit.CmdNo;
        }

        /// <summary>認識を始める/止める。できなければ false</summary>
        public bool SetState(bool on)
        {
            if (!Enable)
            {
                return false;
            }
            // Asking for the state that is already set returns true without calling the engine.
            if (on == Active)
            {
                return true;
            }
            try
            {
                if (on)
                {
                    _engine.RecognizeAsync(RecognizeMode.Multiple);
                }
                else
                {
                    _engine.RecognizeAsyncCancel();
                }
                // Active changes only after the engine call has succeeded.
                Active = on;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// toggle なら認識の On/Off を切り替え (On にするときは言葉を読み直す)、今の状態を数秒表示する
        /// </summary>
        public void RuleUpdate(bool toggle, bool dark)
        {
            if (toggle && Enable)
            {
                if (!Active)
                {
                    try
                    {
                        // The words are loaded again before switching on, so changes to the table
                        // take effect; a failure here is ignored and switching on goes ahead.
                        LoadGrammar();
                    }
                    catch
                    {
                    }
                }
                SetState(!Active);
            }
            // The popup is shown even when nothing was toggled or recognition is not available.
            ShowState(dark);
        }

        /// <summary>VoiceData 要素 (認識の信頼度のしきい値) を書き出す</summary>
        public void SaveData(XmlWriter w)
        {
            w.WriteStartElement("VoiceData");
            // Written with two decimals in invariant culture, so 0.6 is stored as "0.60".
            w.WriteElementString("Confidence", _confidence.ToString("0.00", CultureInfo.InvariantCulture));
            w.WriteEndElement();
        }

        /// <summary>VoiceData 要素を読み込む (読めない値は今の値のまま)</summary>
        public void LoadData(XmlReader r)
        {
            VoiceSetDlg.ReadValues(r, (name, text) =>
            {
                // Text that does not parse, or a value outside 0 to 1 such as "1.5", leaves the
                // threshold unchanged.
                if (name == "Confidence" &&
                    double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) &&
                    0 <= v && v <= 1)
                {
                    _confidence = v;
                }
            });
        }

        /// <summary>table の言葉で文法を読み直す</summary>
        private void LoadGrammar()
        {
            // Empty words are dropped and duplicates are removed before the choices are built.
            string[] words = _table.Select(n => n.Voice).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToArray();
            // The grammar's culture is set to the recognizer's culture, because the two have to
            // match.
            var builder = new GrammarBuilder(new Choices(words)) { Culture = _culture };
            // Old grammars are unloaded first, so only the current word list is recognized.
            _engine.UnloadAllGrammars();
            _engine.LoadGrammar(new Grammar(builder));
        }

        /// <summary>認識した (認識エンジンのスレッド)</summary>
        private void Engine_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            // With the default threshold of 0.6, a result with confidence 0.55 is ignored.
            if (e.Result == null || e.Result.Confidence < _confidence)
            {
                return;
            }
            string text = e.Result.Text;
            // Runs on the recognizer's thread, so the event is posted to the UI thread instead of
            // being raised here.
            _dispatcher.BeginInvoke(new Action(() => EventRecognition?.Invoke(this, new ListenArgs(text))));
        }

        /// <summary>認識の状態と聞き取る言葉を画面中央に3秒表示する</summary>
        private void ShowState(bool dark)
        {
            try
            {
                // Closing the previous popup first keeps at most one popup on screen.
                _popup?.Close();
                var text = new StringBuilder(Active ? "音声認識:On" : "音声認識:Off");
                // Only the On state lists the words that can be spoken.
                if (Active)
                {
                    foreach (VoiceTable row in _table)
                    {
                        text.Append('\n').Append(row.Voice);
                    }
                }
                var win = new Window
                {
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    Topmost = true,
                    Background = dark ? Brushes.Black : Brushes.White,
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Content = new TextBlock
                    {
                        Text = text.ToString(),
                        Foreground = dark ? Brushes.White : Brushes.Black,
                        FontSize = 14,
                        Margin = new Thickness(16, 10, 16, 10),
                    },
                };
                // 大きさが決まったら作業領域の中央へ
                win.SizeChanged += (s, e) =>
                {
                    // SystemParameters.WorkArea is the primary monitor's work area; with a width
                    // of 1920 and a popup 200 wide, Left comes out at 860.
                    Rect area = SystemParameters.WorkArea;
                    win.Left = area.Left + (area.Width - win.ActualWidth) / 2;
                    win.Top = area.Top + (area.Height - win.ActualHeight) / 2;
                };
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                timer.Tick += (s, e) =>
                {
                    // Stopping the timer makes it fire only once.
                    timer.Stop();
                    win.Close();
                };
                win.Closed += (s, e) =>
                {
                    // Also stops the timer when the popup is closed early by the next ShowState
                    // call.
                    timer.Stop();
                    // The check on identity keeps a newer popup from losing its reference when an
                    // older one closes.
                    if (_popup == win)
                    {
                        _popup = null;
                    }
                };
                _popup = win;
                // ShowActivated = false keeps the popup from taking focus away from the active
                // window.
                win.Show();
                timer.Start();
            }
            catch
            {
                // On any failure no popup is tracked.
                _popup = null;
            }
        }
    }
}
