using System.Windows.Controls;

namespace ControlLibrary
{
    /// <summary>
    /// 独自のテーマスタイルを当てるためのリストボックス
    /// </summary>
    public class UserListBox : ListBox
    {
    }
}
