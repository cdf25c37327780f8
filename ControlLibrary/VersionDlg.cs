using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ControlLibrary
{
    /// <summary>
    /// バージョン情報ダイアログ
    /// </summary>
    public class VersionDlg : Window
    {
        public VersionDlg(VersionInfo info)
        {
            Title = info.Title;
            Width = 440;
            Height = 200;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            // Dark mode gives white text on black; otherwise it is black text on white.
            Background = info.DarkMode ? Brushes.Black : Brushes.White;
            Foreground = info.DarkMode ? Brushes.White : Brushes.Black;

            // A 2×2 grid: column 0 sizes to the icon and column 1 takes the remaining width; row 1
            // sizes to the button and row 0 takes the rest of the height.
            var grid = new Grid { Margin = new Thickness(12) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var icon = new Image
            {
                Source = info.IconImage, Width = 48, Height = 48,
                Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top,
            };
            // Having no row or column set, the icon lands in row 0, column 0.
            grid.Children.Add(icon);

            // タイトル・著作権・URL
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = info.Title, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = info.Copyright, Margin = new Thickness(0, 6, 0, 0) });
            var link = new Hyperlink(new Run(info.VectorUrl));
            if (info.DarkMode)
                link.Foreground = Brushes.LightSkyBlue;
            // Opens the URL with the shell's "open" verb, with this dialog as owner.
            link.Click += (s, e) => Win32API.Execute(this, "open", info.VectorUrl);
            panel.Children.Add(new TextBlock(link) { Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap });
            Grid.SetColumn(panel, 1);
            grid.Children.Add(panel);

            // OK (Enter でも閉じる。Esc は KeyDown で閉じる)
            var ok = new Button
            {
                Content = "OK", Width = 80, IsDefault = true,
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            ok.Click += (s, e) => Close();
            KeyDown += (s, e) => { if (e.Key == Key.Escape) Close(); };
            Grid.SetRow(ok, 1);
            // Spanning both columns lets the right alignment put the button at the right edge of
            // the whole dialog.
            Grid.SetColumnSpan(ok, 2);
            grid.Children.Add(ok);

            Content = grid;
        }
    }
}
