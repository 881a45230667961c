/*
 * Extends the WPF progress bar so that setting TargetValue animates Value from its current
 * position to the new number instead of jumping. It also adds an integer CornerRadius property for
 * a template to bind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Zenvitor.ZalveTec.Controls
{
    public class BeautyProgressBar : ProgressBar
    {
        public static readonly DependencyProperty TargetValueProperty =
            DependencyProperty.Register("TargetValue", typeof(int), typeof(BeautyProgressBar), new PropertyMetadata(default(int), TargetValueChanged));

        public int TargetValue
        {
            get { return (int)GetValue(TargetValueProperty); }
            set { SetValue(TargetValueProperty, value); }
        }

        private static void TargetValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BeautyProgressBar beautyProgressBar = (BeautyProgressBar)d;
            int newValue = System.Convert.ToInt32(e.NewValue);
            // The animation starts from the bar's current Value, so a change made mid-animation
            // continues from where the bar is. It lasts one second at normal speed, and SpeedRatio
            // 5 makes it play in about 0.2 s. The animation holds its end value, so set
            // TargetValue rather than Value.
            System.Windows.Media.Animation.DoubleAnimation da = new System.Windows.Media.Animation.DoubleAnimation(beautyProgressBar.Value, newValue, new Duration(System.TimeSpan.FromSeconds(1)));
            da.SpeedRatio = 5;
            beautyProgressBar.BeginAnimation(RangeBase.ValueProperty, da);
        }

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(int), typeof(BeautyProgressBar), new PropertyMetadata(default(int)));

        public int CornerRadius
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
