/*
 * Code-behind for the remote cast page, which gets a new RemoteCastPageViewModel as its
 * DataContext when it is built.
 */
using Zenvitor.ZalveTec.ViewModel;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// RemoteCastPage.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteCastPage
    {
        /// <summary>
        /// Returns the instance that SingletonBase holds; new RemoteCastPage() makes a separate
        /// page.
        /// </summary>
        public static RemoteCastPage GetInstance()
        {
            return SingletonBase<RemoteCastPage>.GetInstance();
        }

        public RemoteCastPage()
        {
            InitializeComponent();
            DataContext = new RemoteCastPageViewModel();
        }
    }
}
