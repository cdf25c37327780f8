using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ControlLibrary
{
    /// <summary>
    /// ダークモード/ライトモードの配色 (アプリ全体の暗黙スタイル)
    /// </summary>
    public static class ColorTheme
    {
        // ---- uxtheme.dll (序数でのみ公開されている関数) ----------------------

        private const int ModeDefault = 0, ModeForceDark = 2, ModeForceLight = 3;

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int SetPreferredAppModeFunc(int mode);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate void FlushMenuThemesFunc();

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);
        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr module);
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        private static extern IntPtr GetProcAddress(IntPtr module, IntPtr ordinal);

        private static IntPtr _uxtheme;
        private static SetPreferredAppModeFunc _setPreferredAppMode;
        private static FlushMenuThemesFunc _flushMenuThemes;

        /// <summary>uxtheme.dll を読み込み、ダークモード関数を取得する</summary>
        public static void DllHook()
        {
            if (_uxtheme != IntPtr.Zero)
                return;
            try
            {
                _uxtheme = LoadLibrary("uxtheme.dll");
                if (_uxtheme == IntPtr.Zero)
                    return;
                var mode = GetProcAddress(_uxtheme, new IntPtr(135));     // SetPreferredAppMode
                var flush = GetProcAddress(_uxtheme, new IntPtr(136));    // FlushMenuThemes
                if (mode != IntPtr.Zero)
                    _setPreferredAppMode = Marshal.GetDelegateForFunctionPointer<SetPreferredAppModeFunc>(mode);
                if (flush != IntPtr.Zero)
                    _flushMenuThemes = Marshal.GetDelegateForFunctionPointer<FlushMenuThemesFunc>(flush);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // Windows 以外・古い Windows では何もしない
            }
        }

        /// <summary>uxtheme.dll を解放する</summary>
        public static void DllFree()
        {
            _setPreferredAppMode = null;
            _flushMenuThemes = null;
            if (_uxtheme == IntPtr.Zero)
                return;
            try
            {
                FreeLibrary(_uxtheme);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
            }
            _uxtheme = IntPtr.Zero;
        }

        /// <summary>Win32 メニューなどの配色を強制する (どちらも false なら既定)</summary>
        public static void DarkForce(bool dark, bool light)
        {
            if (_setPreferredAppMode == null)
                return;
            _setPreferredAppMode(dark ? ModeForceDark : light ? ModeForceLight : ModeDefault);
            _flushMenuThemes?.Invoke();
        }

        // ---- 暗黙スタイル ----------------------------------------------------

        private static readonly Brush DarkBack = Frozen(Color.FromRgb(0x20, 0x20, 0x20));
        private static readonly Brush DarkText = Brushes.White;
        private static readonly Brush DarkLine = Frozen(Color.FromRgb(0x40, 0x40, 0x40));
        private static readonly Brush DarkRow = Frozen(Color.FromRgb(0x2C, 0x2C, 0x2C));

        /// <summary>最初に見つかった元のスタイル (BasedOn 用)</summary>
        private static readonly Dictionary<Type, Style> _base = new Dictionary<Type, Style>();

        /// <summary>コンテキストメニューの配色</summary>
        public static void MenuTheme(bool dark)
        {
            SetStyle(typeof(ContextMenu), dark ? DarkBack : null, dark ? DarkText : null, dark ? DarkLine : null);
            SetStyle(typeof(MenuItem), dark ? DarkBack : null, dark ? DarkText : null, null);
        }

        /// <summary>ツールチップの配色</summary>
        public static void ToolTipTheme(bool dark)
        {
            SetStyle(typeof(ToolTip), dark ? DarkBack : null, dark ? DarkText : null, dark ? DarkLine : null);
        }

        /// <summary>スクロールバーの配色</summary>
        public static void ScrollTheme(bool dark, Color back)
        {
            var brush = dark ? DarkBack : Frozen(back);
            SetStyle(typeof(ScrollBar), brush, null, brush);
        }

        /// <summary>ボタンの配色</summary>
        public static void ButtonTheme(bool dark, Color back, Color text)
        {
            SetStyle(typeof(Button), dark ? DarkBack : Frozen(back), dark ? DarkText : Frozen(text), dark ? DarkLine : null);
        }

        /// <summary>リストビュー・リストボックスの配色 (1 行おきに rowBack)</summary>
        public static void ListViewTheme(bool dark, Color back, Color text, Color rowBack, Color line)
        {
            var bg = dark ? DarkBack : Frozen(back);
            var fg = dark ? DarkText : Frozen(text);
            var bd = dark ? DarkLine : Frozen(line);
            var row = dark ? DarkRow : Frozen(rowBack);

            foreach (var type in new[] { typeof(ListView), typeof(ListBox) })
                SetStyle(type, bg, fg, bd, null, s => s.Setters.Add(new Setter(ItemsControl.AlternationCountProperty, 2)));
            // 派生クラスには ListBox の暗黙スタイルが効かないので個別に登録する
            SetStyle(typeof(UserListBox), null, null, null, Application.Current?.Resources[typeof(ListBox)] as Style);

            foreach (var type in new[] { typeof(ListViewItem), typeof(ListBoxItem) })
            {
                SetStyle(type, null, null, null, null, s =>
                {
                    var trigger = new Trigger { Property = ItemsControl.AlternationIndexProperty, Value = 1 };
                    trigger.Setters.Add(new Setter(Control.BackgroundProperty, row));
                    s.Triggers.Add(trigger);
                });
            }
        }

        /// <summary>コンボボックスの配色</summary>
        public static void ComboBoxTheme(bool dark, Color back)
        {
            // 閉じた状態の表面はテーマの明るい色のままなので、文字色は変えない
            SetStyle(typeof(ComboBox), dark ? DarkBack : Frozen(back), null, dark ? DarkLine : null);
        }

        /// <summary>type の暗黙スタイルを作ってアプリのリソースに置く (null の色は変えない)</summary>
        private static void SetStyle(Type type, Brush back, Brush text, Brush line,
            Style basedOn = null, Action<Style> more = null)
        {
            var app = Application.Current;
            if (app == null)
                return;
            if (!_base.ContainsKey(type))
                _base[type] = app.TryFindResource(type) as Style;

            var style = new Style(type, basedOn ?? _base[type]);
            if (back != null)
                style.Setters.Add(new Setter(Control.BackgroundProperty, back));
            if (text != null)
                style.Setters.Add(new Setter(Control.ForegroundProperty, text));
            if (line != null)
                style.Setters.Add(new Setter(Control.BorderBrushProperty, line));
            more?.Invoke(style);
            app.Resources[type] = style;
        }

        private static Brush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
