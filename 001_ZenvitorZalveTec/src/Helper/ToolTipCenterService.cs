using System.Windows;
using System.Windows.Controls;

namespace Zenvitor.ZalveTec.Helper
{
    /// <summary>
    /// Attached property that centres a control's ToolTip horizontally over it each time it opens.
    /// </summary>
    public class ToolTipCenterService : DependencyObject
    {
        // Gets the value of the IsCenter attached property
        // for a given dependency object.
        public static bool GetIsCenter(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsCenterProperty);
        }

        // Sets the value of the IsCenter attached property
        // for a given dependency object. 
        public static void SetIsCenter(DependencyObject obj, bool value)
        {
            obj.SetValue(IsCenterProperty, value);
        }
        // Define the attached property: 
        // name: IsCenter, owner type: ToolTipCenterService, 
        // property type: bool type, default value: false,
        // property changed handler: OnIsCenterChanged.
        public static readonly DependencyProperty IsCenterProperty
            = DependencyProperty.RegisterAttached("IsCenter", typeof(bool), typeof(ToolTipCenterService),
                new PropertyMetadata(false, new PropertyChangedCallback(OnIsCenterChanged)));
        public bool IsCenter
        {
            get
            {
                return (bool)GetValue(IsCenterProperty);
            }

            set
            {
                SetValue(IsCenterProperty, value);
            }
        }
        /// <summary>
        /// Called when the value of the attached property IsCenter changes.
        /// </summary>
        /// <param name="d">
        /// The reference to the dependency object on which the attached property is set.
        /// </param>
        /// <param name="e">
        /// Provides information about the change.
        /// </param>
        static void OnIsCenterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The handler is removed first, so a change back to false leaves none and repeated
            // changes to true leave only one.
            ToolTipService.RemoveToolTipOpeningHandler(d, OnDependencyObjectToolTipOpening);
            if ((bool)e.NewValue)
                ToolTipService.AddToolTipOpeningHandler(d, OnDependencyObjectToolTipOpening);
        }

        static void OnDependencyObjectToolTipOpening(object sender, ToolTipEventArgs e)
        {
            FrameworkElement placementTarget = sender as FrameworkElement;
            if (placementTarget != null)
            {
                // Only an explicit ToolTip object is centred; a plain string or other content set
                // as ToolTip is skipped.
                ToolTip toolTip = placementTarget.ToolTip as ToolTip;
                if (toolTip != null)
                {
                    // Measuring with unlimited space gives the natural size, so DesiredSize is
                    // valid before the popup is laid out.
                    toolTip.Measure(new System.Windows.Size(double.MaxValue, double.MaxValue));

                    // Centres the tooltip on the control: a 100-wide control with a 40-wide
                    // tooltip gives an offset of 30; a wider tooltip gives a negative offset.
                    toolTip.HorizontalOffset = (placementTarget.ActualWidth - toolTip.DesiredSize.Width) / 2;
                }
            }


        }
    }
}
