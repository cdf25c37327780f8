/*
 * Converts colors between strings, WPF media colors and System.Drawing colors.
 */
using System.Windows.Media;

namespace WeatherBoard
{
    /// <summary>
    /// 各種変換
    /// </summary>
    public static class Converter
    {
        public static bool String2MediaColor(string str, out Color col)
        {
            col = Color.FromArgb(0, 0, 0, 0);
            // Null or empty input returns false with all four channels zero. Other text goes to
            // ColorConverter without a catch here.
            if (null == str || 0 == str.Length) return false;
            col = (Color)ColorConverter.ConvertFromString(str);
            return true;
        }
        /// <summary>
        /// The alpha, red, green and blue channels are copied one by one; Media2DrawColor does the
        /// reverse.
        /// </summary>
        public static Color Draw2MediaColor(System.Drawing.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
        public static System.Drawing.Color Media2DrawColor(Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
