/*
 * Immutable event data for a forecast update: the web area code, whether the region or only the
 * place is being switched, and the entry index to show after a region switch.
 */
using System;

namespace WeatherBoard
{
    // 天気予報更新用のイベント引数
    public class UpdateEventArgs
    {
        public UpdateEventArgs( string code , bool area , int index) {
            Code = code;
            Area = area;
            Index = index;
        }
        public string Code { get; private set; }        // Web access地域コード
        public bool Area { get; private set; }          // 切替判断 true:地域切替、false:場所切替
        public int Index { get; private set; }          // 地域切替時の表示indexコード
    }
}
