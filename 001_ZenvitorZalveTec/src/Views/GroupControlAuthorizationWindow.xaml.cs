/*
 * Modal consent dialog for group control: the constructor fills the title and button texts from
 * localized strings, and each button stores the choice in IsAgreed and the dialog result, then
 * closes.
 */
using System.Windows;
using Zenvitor.ZalveTec.Localization;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// GroupControlAuthorizationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GroupControlAuthorizationWindow : Window
    {
        public bool IsAgreed { get; private set; }
        public GroupControlAuthorizationWindow()
        {
            InitializeComponent();
            TxtTitle.Text = LangEx.Get("groupCpntrolStr");
            BtnAgree.Content = LangEx.Get("Allow");
            BtnRefuse.Content = LangEx.Get("Refuse");
        }
        private void BtnAgree_Click(object sender, RoutedEventArgs e)
        {
            IsAgreed = true;
            // WPF allows setting DialogResult only on a window opened with ShowDialog, and that
            // value becomes ShowDialog's return.
            DialogResult = true;
            Close();
        }

        private void BtnRefuse_Click(object sender, RoutedEventArgs e)
        {
            IsAgreed = false;
            DialogResult = false;
            Close();
        }
    }
}
