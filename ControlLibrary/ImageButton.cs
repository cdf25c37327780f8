using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ControlLibrary
{
    /// <summary>
    /// On/Off の二枚の画像を切り替えて表示するボタン
    /// </summary>
    public class ImageButton : Button
    {
        public static readonly DependencyProperty ImageOnProperty =
            DependencyProperty.Register(nameof(ImageOn), typeof(ImageSource), typeof(ImageButton),
                new PropertyMetadata(null, (d, e) => ((ImageButton)d).UpdateImage()));
        public static readonly DependencyProperty ImageOffProperty =
            DependencyProperty.Register(nameof(ImageOff), typeof(ImageSource), typeof(ImageButton),
                new PropertyMetadata(null, (d, e) => ((ImageButton)d).UpdateImage()));

        private readonly Image _image = new Image { Width = 24, Height = 24 };
        private bool _disable;

        public ImageButton()
        {
            Content = _image;
        }

        /// <summary>On のときの画像</summary>
        public ImageSource ImageOn
        {
            get { return (ImageSource)GetValue(ImageOnProperty); }
            set { SetValue(ImageOnProperty, value); }
        }

        /// <summary>Off のときの画像 (なければ On の画像)</summary>
        public ImageSource ImageOff
        {
            get { return (ImageSource)GetValue(ImageOffProperty); }
            set { SetValue(ImageOffProperty, value); }
        }

        /// <summary>ボタンを畳む</summary>
        public bool IsCollapsed
        {
            get { return Visibility == Visibility.Collapsed; }
            set { Visibility = value ? Visibility.Collapsed : Visibility.Visible; }
        }

        /// <summary>Off の画像を表示する</summary>
        public bool IsDisable
        {
            get { return _disable; }
            set { _disable = value; UpdateImage(); }
        }

        private void UpdateImage()
        {
            _image.Source = _disable && ImageOff != null ? ImageOff : ImageOn;
        }
    }
}
