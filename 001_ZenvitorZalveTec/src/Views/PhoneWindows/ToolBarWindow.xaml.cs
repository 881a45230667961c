using System.Windows;
using Zenvitor.ZalveTec.ViewModel;

namespace Zenvitor.ZalveTec.Views.PhoneWindows
{
    /// <summary>
    /// The toolbar of one mirror window. The video is a native child window, which WPF cannot
    /// draw over, so the toolbar is a separate top-level window that the mirror window owns and
    /// places over the top of the video. The owner handles every command's event.
    /// </summary>
    public partial class ToolBarWindow : Window
    {
        public ToolBarWindow(ToolBarWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
