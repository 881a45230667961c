/*
 * Page whose data context is a new DrawingPageViewModel made in its constructor; GetInstance only
 * returns what SingletonBase<DrawingPage>.GetInstance gives.
 */
using System.Windows.Controls;
using Zenvitor.ZalveTec.ViewModel;

namespace Zenvitor.ZalveTec.Views
{
    public partial class DrawingPage : Page
    {
        public static DrawingPage GetInstance()
        {
            return SingletonBase<DrawingPage>.GetInstance();
        }

        public DrawingPage()
        {
            InitializeComponent();
            this.DataContext = new DrawingPageViewModel();
        }

    }
}
