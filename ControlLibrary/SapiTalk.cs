/*
 * Wraps System.Speech text-to-speech: it lists the installed voices for one language, reads text
 * aloud with the chosen voice, and builds a button's right-click menu and tooltip for choosing
 * that voice. Talkers fills a numbered voice table that Readaloud, SetPopupMenu and SetVoiceTip
 * then use through AvatorNo. Speed and volume come from VoiceSetDlg at the moment each text is
 * spoken. If the synthesizer cannot be created, Enable is false and the speaking methods do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Speech.Synthesis;
using System.Windows.Controls;

namespace ControlLibrary
{
    /// <summary>音声合成</summary>
    public class SapiTalk
    {
        /// <summary>インストール済みの話者</summary>
        public class TalkInfo
        {
            internal TalkInfo(VoiceInfo info)
            {
                Name = info.Name;
                Gender = info.Gender;
                Age = info.Age;
            }

            /// <summary>SelectVoice に渡す話者名</summary>
            public string Name { get; private set; }
            public VoiceGender Gender { get; private set; }
            public VoiceAge Age { get; private set; }

            /// <summary>メニューの表示 (名前と性別・年齢)</summary>
            public string Title
            {
                get
                {
                    // NotSet and Neutral both fall to the last case, and Age NotSet shows as an
                    // adult, so every enum value gets a label.
                    string gender = Gender switch { VoiceGender.Male => "男性", VoiceGender.Female => "女性", _ => "中性" };
                    string age = Age switch { VoiceAge.Child => "子供", VoiceAge.Teen => "十代", VoiceAge.Senior => "高齢", _ => "大人" };
                    // For a female adult voice named X this gives "X (女性・大人)".
                    return string.Format("{0} ({1}・{2})", Name, gender, age);
                }
            }
        }

        private readonly SpeechSynthesizer _synth;
        /// <summary>
        /// Keys run 0, 1, 2, … in the order the voices were found, and each Talkers call replaces
        /// the whole table.
        /// </summary>
        private Dictionary<int, TalkInfo> _voices = new Dictionary<int, TalkInfo>();

        public SapiTalk()
        {
            // 音声合成が使えない環境では Enable が false になるだけ
            try
            {
                _synth = new SpeechSynthesizer();
            }
            catch
            {
                _synth = null;
            }
        }

        /// <summary>音声合成が使える</summary>
        public bool Enable { get { return _synth != null; } }

        /// <summary>読み上げの On/Off</summary>
        public bool Talk { get; set; }

        /// <summary>選んだ話者の番号 (Talkers のキー)</summary>
        public int AvatorNo { get; set; }

        /// <summary>
        /// 言語 (LCID の16進文字列、"411" = ja-JP) の使える話者を 0 からの番号で返す。selected がなければ 0 番を選ぶ。
        /// </summary>
        public Dictionary<int, TalkInfo> Talkers(string lcidHex, int selected)
        {
            // A new dictionary is made, not cleared, so a dictionary returned earlier and still
            // used by a menu keeps its entries.
            _voices = new Dictionary<int, TalkInfo>();
            // "411" parses as 0x411 = 1041. A string that is not hex gives an empty table.
            if (Enable && int.TryParse(lcidHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int lcid))
            {
                try
                {
                    foreach (InstalledVoice voice in _synth.GetInstalledVoices())
                    {
                        // Disabled voices and voices without a culture are skipped.
                        if (voice.Enabled && voice.VoiceInfo.Culture != null && voice.VoiceInfo.Culture.LCID == lcid)
                        {
                            // Using Count as the key keeps the numbers consecutive even though
                            // some voices are skipped.
                            _voices.Add(_voices.Count, new TalkInfo(voice.VoiceInfo));
                        }
                    }
                }
                catch
                {
                }
            }
            // A selected number that is not in the table falls back to 0, even when the table is
            // empty.
            AvatorNo = _voices.ContainsKey(selected) ? selected : 0;
            return _voices;
        }

        /// <summary>選んだ話者で読み上げる (速さと音量は VoiceSetDlg の値)</summary>
        public void Readaloud(string text, bool async)
        {
            if (!Enable || string.IsNullOrEmpty(text))
            {
                return;
            }
            try
            {
                // When AvatorNo matches no entry, the synthesizer keeps the voice it already had.
                if (_voices.TryGetValue(AvatorNo, out TalkInfo info))
                {
                    _synth.SelectVoice(info.Name);
                }
                _synth.Rate = VoiceSetDlg.Rate;
                _synth.Volume = VoiceSetDlg.Volume;
                // The asynchronous call queues the text and returns at once; the other call blocks
                // until speaking ends.
                if (async)
                {
                    _synth.SpeakAsync(text);
                }
                else
                {
                    _synth.Speak(text);
                }
            }
            catch
            {
            }
        }

        /// <summary>読み上げ中・待ちの読み上げをすべて止める</summary>
        public void SpeakAsyncCancelAll()
        {
            try
            {
                // Does nothing when the synthesizer could not be created, and errors while
                // cancelling are ignored.
                _synth?.SpeakAsyncCancelAll();
            }
            catch
            {
            }
        }

        /// <summary>ボタンの右クリックメニューに話者の一覧を付ける (話者がなければメニューなし)</summary>
        public void SetPopupMenu(ImageButton button, Dictionary<int, TalkInfo> voices)
        {
            if (button == null)
            {
                return;
            }
            if (voices == null || voices.Count == 0)
            {
                // A null or empty voice list removes any menu the button had before.
                button.ContextMenu = null;
                return;
            }
            var menu = new ContextMenu();
            foreach (var pair in voices)
            {
                // The Tag holds the dictionary key so the click handler can read it back as an
                // int.
                var item = new MenuItem { Header = pair.Value.Title, Tag = pair.Key, IsCheckable = true, IsChecked = pair.Key == AvatorNo };
                item.Click += (s, e) =>
                {
                    AvatorNo = (int)((MenuItem)s).Tag;
                    // Clicking a checkable item toggles only that item, so every item is set again
                    // to keep exactly the chosen one checked, including when the checked item is
                    // clicked a second time.
                    foreach (MenuItem m in menu.Items)
                    {
                        m.IsChecked = (int)m.Tag == AvatorNo;
                    }
                    SetVoiceTip(button, voices);
                };
                menu.Items.Add(item);
            }
            button.ContextMenu = menu;
        }

        /// <summary>ボタンのツールチップ: 音声の On/Off と選んだ話者</summary>
        public void SetVoiceTip(ImageButton button, Dictionary<int, TalkInfo> voices)
        {
            if (button == null)
            {
                return;
            }
            // The result looks like "音声:On" followed by a new line and the voice name, or the
            // first line alone when no voice matches.
            string tip = Talk ? "音声:On" : "音声:Off";
            if (voices != null && voices.TryGetValue(AvatorNo, out TalkInfo info))
            {
                tip += "\n" + info.Name;
            }
            button.ToolTip = tip;
        }
    }
}
