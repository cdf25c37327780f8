using System.Windows;
using System.Windows.Media;

namespace ControlLibrary
{
    /// <summary>
    /// 読み上げイベント引数
    /// </summary>
    public class TalkingArgs
    {
        public TalkingArgs(string text)
        {
            Text = text;
        }
        public string Text { get; private set; }
    }

    public delegate void EventTalkingHandler(object sender, TalkingArgs e);

    /// <summary>
    /// 音声認識イベント引数: 認識した言葉
    /// </summary>
    public class ListenArgs
    {
        public ListenArgs(string text)
        {
            Text = text;
        }
        public string Text { get; private set; }
    }

    /// <summary>
    /// 色選択ダイアログの OK イベント引数
    /// </summary>
    public class EventColorPickerArgs
    {
        public EventColorPickerArgs(FrameworkElement element, Color color)
        {
            this.element = element;
            this.color = color;
        }
        public FrameworkElement element;
        public Color color;
    }

    /// <summary>
    /// 音声コマンド表の一行
    /// </summary>
    public class VoiceTable
    {
        public string Voice { get; set; }
        public int CmdNo { get; set; }
    }

    /// <summary>
    /// 色と名前
    /// </summary>
    public class ColorData
    {
        public ColorData(Color code, string name)
        {
            Code = code;
            Name = name;
        }
        public Color Code { get; private set; }
        public string Name { get; private set; }
    }
}
