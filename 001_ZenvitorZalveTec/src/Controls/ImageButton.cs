/*
 * Picks which ImageSource an ImageButton shows from its pressed and hover state. The choice is
 * made again whenever one of the three image properties changes, the mouse enters or leaves, or
 * IsPressed flips. All these paths meet in UpdateImage, which creates a single Image child on
 * first need and afterwards only swaps its Source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenvitor.ZalveTec.Controls
{
    /// <summary>
    /// Icon button of the dialogs' title bars (close, help); the views give its content. A button
    /// without content shows NormalImage, HoverImage under the mouse and PressedImage while
    /// pressed (each falls back to NormalImage).
    /// </summary>
    public class ImageButton : Button
    {
        /// <summary>
        /// All three image properties share OnImageChanged, so setting any of them, including from
        /// XAML, refreshes the shown image at once.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty =
            DependencyProperty.Register("NormalImage", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null, OnImageChanged));

        public static readonly DependencyProperty HoverImageProperty =
            DependencyProperty.Register("HoverImage", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null, OnImageChanged));

        public static readonly DependencyProperty PressedImageProperty =
            DependencyProperty.Register("PressedImage", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null, OnImageChanged));

        public ImageSource NormalImage
        {
            get { return (ImageSource)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }

        public ImageSource HoverImage
        {
            get { return (ImageSource)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }

        public ImageSource PressedImage
        {
            get { return (ImageSource)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }

        /// <summary>
        /// The Image this button made for itself; it is compared with Content to tell it apart from
        /// content the view set.
        /// </summary>
        private Image image;

        private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageButton)d).UpdateImage();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            UpdateImage();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            UpdateImage();
        }

        /// <summary>
        /// Runs after IsPressed has taken its new value, so UpdateImage sees the current pressed
        /// state.
        /// </summary>
        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);
            UpdateImage();
        }

        private void UpdateImage()
        {
            // Content from the view wins: once Content is anything other than the button's own
            // Image, state changes leave it alone.
            if (Content != null && Content != image)
                return;
            // Example: pressed with PressedImage null gives null here and then NormalImage;
            // hovering with HoverImage set gives HoverImage.
            var source = IsPressed ? PressedImage : (IsMouseOver ? HoverImage : null);
            source = source ?? NormalImage;
            // With no image at all nothing is created, and an Image that was already made keeps
            // its previous Source.
            if (source == null)
                return;
            if (image == null)
            {
                // Created only once; Uniform keeps the picture's aspect ratio inside the button.
                image = new Image { Stretch = Stretch.Uniform };
                Content = image;
            }
            image.Source = source;
        }
    }
}
