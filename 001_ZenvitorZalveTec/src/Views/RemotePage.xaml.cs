using System.Windows.Controls;
using Zenvitor.ZalveTec.ViewModel;

namespace Zenvitor.ZalveTec.Views
{
    public partial class RemotePage : Page
    {
        public static RemotePage GetInstance()
        {
            return SingletonBase<RemotePage>.GetInstance();
        }

        public RemotePage()
        {
            InitializeComponent();
            this.DataContext = new RemotePageViewModel();
        }
    }
}
