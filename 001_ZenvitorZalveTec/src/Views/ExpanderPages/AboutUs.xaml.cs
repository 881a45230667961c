/*
 * Opens the About window, binds the close command to closing it, and uses a new AboutUsViewModel
 * as its data context.
 */
using Zenvitor.ZalveTec.ViewModel;
using System.Windows;
using System.Windows.Input;

namespace Zenvitor.ZalveTec.Views.ExpanderPages
{
    public partial class AboutUs : Window
    {
        public AboutUs()
        {
            InitializeComponent();

            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, (_, __) => SystemCommands.CloseWindow(this)));

            DataContext = new AboutUsViewModel();
        }
    }
}
