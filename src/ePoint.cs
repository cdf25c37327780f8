/*
 * Event data for the board: PointEventArgs carries a screen point at actual screen size with
 * display and local flags, and OpacityArgs carries an opacity value.
 */
namespace WeatherBoard {
    // マウスpointを送受信する更新イベント引数
    public class PointEventArgs {
        public PointEventArgs(System.Windows.Point pos,bool disp=true, bool local=true) {
            Pos = pos;
            Disp = disp;
            Local = local;
        }
        public System.Windows.Point Pos { get; private set; }   // 画面実寸のpoint
        public bool Disp { get; private set; }                  // 表示の切替
        public bool Local { get; private set; }                 // true:local false:reserve
    }

    // 透過率設定用
    public class OpacityArgs {
        /// <summary>
        /// The value is stored as given, with no range check.
        /// </summary>
        public OpacityArgs(int opt) {
            Opacity = opt;
        }
        public int Opacity { get; private set; }
    }
}
