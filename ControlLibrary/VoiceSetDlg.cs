/*
 * Holds the speech speed and volume for the whole process, which SapiTalk reads each time it
 * speaks, and saves them to and loads them from an XML VoiceDlg element. The setters clamp values
 * into range, so saved or loaded values always stay valid. ReadValues is a general reader for the
 * child elements of one element, and VoiceManager uses it as well.
 */
using System;
using System.Globalization;
using System.Xml;

namespace ControlLibrary
{
    /// <summary>読み上げの速さと音量 (設定ファイルの VoiceDlg)</summary>
    public static class VoiceSetDlg
    {
        private static int _rate = 0;
        private static int _volume = 100;

        /// <summary>読み上げの速さ (-10..10)</summary>
        internal static int Rate
        {
            get { return _rate; }
            // Out-of-range values are clamped rather than rejected: 15 becomes 10.
            set { _rate = Math.Clamp(value, -10, 10); }
        }

        /// <summary>読み上げの音量 (0..100)</summary>
        internal static int Volume
        {
            get { return _volume; }
            // −5 becomes 0 and 150 becomes 100.
            set { _volume = Math.Clamp(value, 0, 100); }
        }

        /// <summary>VoiceDlg 要素を書き出す</summary>
        public static void SaveDlgInfo(XmlWriter w)
        {
            w.WriteStartElement("VoiceDlg");
            w.WriteElementString("Rate", Rate.ToString(CultureInfo.InvariantCulture));
            w.WriteElementString("Volume", Volume.ToString(CultureInfo.InvariantCulture));
            w.WriteEndElement();
        }

        /// <summary>VoiceDlg 要素を読み込む (読めない値は今の値のまま、範囲外は範囲に収める)</summary>
        public static void LoadDlgInfo(XmlReader r)
        {
            ReadValues(r, (name, text) =>
            {
                // Values that are not integers are skipped, so the current value stays.
                if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
                {
                    return;
                }
                // Unknown child names are ignored.
                if (name == "Rate")
                {
                    Rate = n;
                }
                else if (name == "Volume")
                {
                    Volume = n;
                }
            });
        }

        /// <summary>
        /// 開始タグ上のリーダーから直下の子要素の名前と文字列を順に渡す。
        /// 終わると自分の終了タグ (空要素ならその要素) の上で止まる。
        /// </summary>
        internal static void ReadValues(XmlReader r, Action<string, string> set)
        {
            // An empty element has no children and no separate end tag, so the reader is left
            // where it is.
            if (r.IsEmptyElement)
            {
                return;
            }
            // The depth of the start tag tells its own end tag apart from the end tags of its
            // children.
            int depth = r.Depth;
            while (r.Read())
            {
                if (r.NodeType == XmlNodeType.EndElement && r.Depth == depth)
                {
                    break;
                }
                // Only direct children are passed on; deeper elements are skipped by the loop.
                if (r.NodeType == XmlNodeType.Element && r.Depth == depth + 1)
                {
                    // ReadString は子要素の終了タグ (空要素ならその要素) で止まる
                    set(r.Name, r.ReadString().Trim());
                }
            }
        }
    }
}
