/*
 * Places this window at the bottom-right corner of the primary screen's work area once it loads,
 * and binds it to a new PhoneToWindowConnectingViewModel. The loaded handler reads the taskbar
 * position from ScreenHelper and picks one of two ways to compute the offset.
 */
using Zenvitor.ZalveTec.ViewModel;
using System.Windows;

namespace Zenvitor.ZalveTec.Views.ConnectPopWindows
{
    /// <summary>
    /// PhoneToWindowConnecting.xaml 的交互逻辑
    /// </summary>
    public partial class PhoneToWindowConnecting : Window
    {
        public PhoneToWindowConnecting()
        {
            InitializeComponent();
            DataContext = new PhoneToWindowConnectingViewModel();
        }

        //保存左右两边的边缘宽度
        private double GetWidthLeftRight()
        {
            // Gives the screen width minus the working-area width, in Windows Forms pixels; for
            // example, a 60-pixel side taskbar on a 1920-wide screen gives 60.
            return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
        }

        //保存上下边缘的高度
        private double GetHeightTopBottom()
        {
            return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
        }

        private void pushConnect_Loaded(object sender, RoutedEventArgs e)
        {
            double workW = SystemParameters.WorkArea.Width;
            double workH = SystemParameters.WorkArea.Height;
            var pos = ScreenHelper.GetTaskBarPos();
            switch (pos)
            {
                // With a bottom or right taskbar, the work area starts at zero, so its width and
                // height are its right and bottom edges.
                case TaskBarPos.Bottom:
                case TaskBarPos.Right:
                    this.Left = workW - this.Width;
                    this.Top = workH - this.Height;
                    break;
                default:
                    // Here the taskbar thickness is divided by the scale factor to turn pixels
                    // into WPF units: 60 at 1.5 adds 40.
                    this.Left = workW - this.Width + GetWidthLeftRight() / DpiHelper.DpiScaleFactorX;
                    this.Top = workH - this.Height + GetHeightTopBottom() / DpiHelper.DpiScaleFactorY;
                    break;
            }
        }
    }
}
