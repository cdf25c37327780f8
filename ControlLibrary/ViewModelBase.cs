namespace ControlLibrary
{
    /// <summary>
    /// 設定クラスの基底 (Settings が継承する)
    /// </summary>
    public class ViewModelBase
    {
    }
}
