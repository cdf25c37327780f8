/*
 * Immutable event data telling a board to show or hide: which board type, which forecast entry to
 * show, the target window position and the animation mode. Every value is set only through the
 * constructor.
 */
using System;

using ControlLibrary;

namespace WeatherBoard
{
    // board表示非表示のイベント引数
    public class DispEventArgs {
        /// <summary>
        /// Defaults give a shown board, entry 0, coordinates -1, -1 and automatic animation; x and
        /// y are packed into one DPoint.
        /// </summary>
        public DispEventArgs( BoardType type, bool disp = true, int index=0 
                            , int x = -1, int y = -1
                            , AnimationType anime = AnimationType.Auto ) {
            Type = type;
            Disp = disp;
            Index = index;
            Pos = new DPoint(x, y);
            Anime = anime;
        }
        public BoardType Type { get; private set; }                     // 表示位置の型
        public bool Disp { get; private set; }                          // 表示非表示の切替
        public int Index { get; private set; }                          // 表示する天気情報の指定
        public DPoint Pos { get; private set; }                         // boardを表示する対象Windowの位置
        public AnimationType Anime { get; private set; }                // 表示はアニメを使用するかの表示タイプ
    }
}
