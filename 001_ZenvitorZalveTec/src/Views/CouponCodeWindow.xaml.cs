/*
 * Code-behind for the coupon code window, whose constructor only loads its XAML.
 */
namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// CouponCodeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CouponCodeWindow
    {
        public CouponCodeWindow()
        {
            InitializeComponent();
        }
    }
}
