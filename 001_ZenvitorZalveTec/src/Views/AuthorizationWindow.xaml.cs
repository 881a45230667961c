/*
 * Code-behind for a window whose view model is built from the key and name passed to the
 * constructor.
 */
using System.Windows;
using Zenvitor.ZalveTec.ViewModel;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// Interaction logic for AuthorizationWindow.xaml
    /// </summary>
    public partial class AuthorizationWindow : Window
    {

        public AuthorizationWindow(string key, string name)
        {
            InitializeComponent();
            DataContext = new AuthorizationWindowViewModel(key, name);
        }
    }
}
