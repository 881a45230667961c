/*
 * Declares a button whose default style is looked up by its own type. It adds dependency
 * properties for a corner radius and for the border, background and foreground brushes that a
 * template can apply while the mouse is over the button. The class itself only stores these values
 * and never reads them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenvitor.ZalveTec.Controls
{
    public class ButtonEx : Button
    {
        public static readonly DependencyProperty ButtonExCornerRadiusProperty =
         DependencyProperty.Register("ButtonExCornerRadius", typeof(CornerRadius), typeof(ButtonEx),
           new PropertyMetadata(new CornerRadius()));

        /// <summary>
        /// The two hover brushes below default to Transparent, so a template that uses them shows
        /// no hover border or fill until they are set.
        /// </summary>
        public static readonly DependencyProperty HoverBorderBrushProperty =
      DependencyProperty.Register("HoverBorderBrush", typeof(Brush), typeof(ButtonEx),
        new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty HoverBackgroundProperty =
      DependencyProperty.Register("HoverBackground", typeof(Brush), typeof(ButtonEx),
        new PropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// The hover text defaults to black rather than transparent, so hovered text stays readable
        /// when the property is left unset.
        /// </summary>
        public static readonly DependencyProperty HoverForegroundProperty =
     DependencyProperty.Register("HoverForeground", typeof(Brush), typeof(ButtonEx),
       new PropertyMetadata(Brushes.Black));

        /// <summary>
        /// Overriding the default style key makes WPF look for a style keyed to ButtonEx instead of
        /// Button. The template that uses the hover and corner properties must therefore come from
        /// a style that targets ButtonEx.
        /// </summary>
        static ButtonEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonEx), new FrameworkPropertyMetadata(typeof(ButtonEx)));
        }

        public CornerRadius ButtonExCornerRadius
        {
            get { return (CornerRadius)GetValue(ButtonExCornerRadiusProperty); }
            set { SetValue(ButtonExCornerRadiusProperty, value); }
        }

        public Brush HoverBorderBrush
        {
            get { return (Brush)GetValue(HoverBorderBrushProperty); }
            set { SetValue(HoverBorderBrushProperty, value); }
        }

        public Brush HoverBackground
        {
            get { return (Brush)GetValue(HoverBackgroundProperty); }
            set { SetValue(HoverBackgroundProperty, value); }
        }

        public Brush HoverForeground
        {
            get { return (Brush)GetValue(HoverForegroundProperty); }
            set { SetValue(HoverForegroundProperty, value); }
        }
    }
}
