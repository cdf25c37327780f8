using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace ControlLibrary
{
    /// <summary>閉じるボタン (×)</summary>
    public class CrossButton : Button
    {
        public CrossButton()
        {
            GlyphButton.Setup(this, "M2,2 L8,8 M8,2 L2,8", false, 16);
        }
    }

    /// <summary>最小化ボタン (_)</summary>
    public class UnderButton : Button
    {
        public UnderButton()
        {
            GlyphButton.Setup(this, "M1,8 L9,8", false, 16);
        }
    }

    /// <summary>透過の切り替えボタン (/)</summary>
    public class SlopeButton : Button
    {
        public SlopeButton()
        {
            GlyphButton.Setup(this, "M2,9 L8,1", false, 16);
        }
    }

    /// <summary>
    /// 矢印ボタン (向きは配置 HorizontalAlignment / VerticalAlignment で決まる)
    /// </summary>
    public class ArrowButton : Button
    {
        private readonly RotateTransform _rotate = new RotateTransform(0, 5, 5);
        private DispatcherTimer _timer;

        public ArrowButton()
        {
            GlyphButton.Setup(this, "M3,1 L8,5 L3,9 Z", true, 20).RenderTransform = _rotate;
            Loaded += (s, e) => _rotate.Angle = Angle();
        }

        /// <summary>左→左向き、右→右向き、それ以外は上→上向き、下→下向き、既定は右向き</summary>
        private double Angle()
        {
            if (HorizontalAlignment == HorizontalAlignment.Left) return 180;
            if (HorizontalAlignment == HorizontalAlignment.Right) return 0;
            if (VerticalAlignment == VerticalAlignment.Top) return 270;
            if (VerticalAlignment == VerticalAlignment.Bottom) return 90;
            return 0;
        }

        /// <summary>キー操作のときに一瞬押された表示にする (Click は発生しない)</summary>
        public void on()
        {
            Background = GlyphButton.PressBrush;
            if (_timer == null)
            {
                _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
                _timer.Tick += (s, e) =>
                {
                    _timer.Stop();
                    Background = Brushes.Transparent;
                };
            }
            _timer.Stop();
            _timer.Start();
        }
    }

    /// <summary>記号ボタンの共通設定</summary>
    internal static class GlyphButton
    {
        internal static readonly Brush HoverBrush = Frozen(Color.FromArgb(0x30, 0x80, 0x80, 0x80));
        internal static readonly Brush PressBrush = Frozen(Color.FromArgb(0x70, 0x80, 0x80, 0x80));
        private static readonly Brush GlyphBrush = Frozen(Color.FromRgb(0x80, 0x80, 0x80));
        private static ControlTemplate _template;

        /// <summary>大きさ・背景・テンプレート・記号 (10x10 の座標) を設定し、記号の Path を返す</summary>
        internal static Path Setup(Button button, string glyph, bool fill, double size)
        {
            button.Width = size;
            button.Height = size;
            button.Padding = new Thickness(size / 5);
            button.Background = Brushes.Transparent;
            button.BorderThickness = new Thickness(0);
            button.Cursor = Cursors.Hand;
            button.Focusable = false;
            button.Template = _template ??= CreateTemplate();

            var path = new Path
            {
                Data = Geometry.Parse(glyph),
                Stroke = GlyphBrush,
                StrokeThickness = fill ? 1 : 1.5,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,
                Fill = fill ? GlyphBrush : null,
            };
            var canvas = new Canvas { Width = 10, Height = 10 };
            canvas.Children.Add(path);
            button.Content = new Viewbox { Child = canvas };
            return path;
        }

        /// <summary>背景だけの簡単なテンプレート (マウスオーバー・押下・無効の表示付き)</summary>
        private static ControlTemplate CreateTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border), "bd");
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(3));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(FrameworkElement.MarginProperty, new TemplateBindingExtension(Control.PaddingProperty));
            border.AppendChild(content);

            var template = new ControlTemplate(typeof(Button)) { VisualTree = border };
            template.Triggers.Add(MakeTrigger(UIElement.IsMouseOverProperty, true, Border.BackgroundProperty, HoverBrush));
            template.Triggers.Add(MakeTrigger(ButtonBase.IsPressedProperty, true, Border.BackgroundProperty, PressBrush));
            template.Triggers.Add(MakeTrigger(UIElement.IsEnabledProperty, false, UIElement.OpacityProperty, 0.3));
            return template;
        }

        private static Trigger MakeTrigger(DependencyProperty property, bool value, DependencyProperty target, object setValue)
        {
            var trigger = new Trigger { Property = property, Value = value };
            trigger.Setters.Add(new Setter(target, setValue, "bd"));
            return trigger;
        }

        private static Brush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
