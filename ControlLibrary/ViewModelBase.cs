using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ControlLibrary
{
    /// <summary>
    /// プロパティ変更通知の基底クラス
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
