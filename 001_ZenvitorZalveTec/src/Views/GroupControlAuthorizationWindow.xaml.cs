using System.Windows;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// GroupControlAuthorizationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GroupControlAuthorizationWindow : Window
    {
        /// <summary>
        /// Stays false when the window is closed without either button, so callers should read that
        /// as a refusal.
        /// </summary>
        public bool IsAgreed { get; private set; }
        public GroupControlAuthorizationWindow()
        {
            InitializeComponent();
        }
        private void BtnAgree_Click(object sender, RoutedEventArgs e)
        {
            IsAgreed = true;
            // Setting DialogResult throws unless the window was opened with ShowDialog.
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
