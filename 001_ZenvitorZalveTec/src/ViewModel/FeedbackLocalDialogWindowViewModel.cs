/*
 * Holds the state of a two-choice dialog: AccessCommand sets WindowResult to true, RefusedCommand
 * sets it to false, and null means neither command has run.
 */
using GalaSoft.MvvmLight.Command;

namespace Zenvitor.ZalveTec.ViewModel
{
    class FeedbackLocalDialogWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Nullable so a bound view can tell an unanswered dialog from a refusal.
        /// </summary>
        private bool? windowResult;
        public bool? WindowResult
        {
            get { return windowResult; }
            set { Set(ref windowResult, value); }
        }

        public RelayCommand RefusedCommand { get; private set; }

        public RelayCommand AccessCommand { get; private set; }

        public FeedbackLocalDialogWindowViewModel()
        {
            RefusedCommand = new RelayCommand(RefusedCommandImp);
            AccessCommand = new RelayCommand(AccessCommandImp);
        }

        private void AccessCommandImp()
        {
            WindowResult = true;
        }

        private void RefusedCommandImp()
        {
            WindowResult = false;
        }
    }
}
