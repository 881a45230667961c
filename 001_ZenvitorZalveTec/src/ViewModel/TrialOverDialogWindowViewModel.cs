/*
 * Holds the result of a two-choice dialog: accepting records a behaviour event and sets
 * WindowResult to true, and refusing only sets it to false.
 */
using GalaSoft.MvvmLight.Command;
using System;
using Zenvitor.ZalveTec.AppClasses;

namespace Zenvitor.ZalveTec.ViewModel
{
    class TrialOverDialogWindowViewModel : ViewModelBase
    {
        private bool? windowResult;
        public bool? WindowResult
        {
            get { return windowResult; }
            set { Set(ref windowResult, value); }
        }

        public RelayCommand RefusedCommand { get; private set; }

        public RelayCommand AccessCommand { get; private set; }

        public TrialOverDialogWindowViewModel()
        {
            RefusedCommand = new RelayCommand(RefusedCommandImp);
            AccessCommand = new RelayCommand(AccessCommandImp);
        }

        private void AutoClose_Tick(object sender, EventArgs e)
        {

        }

        private void AccessCommandImp()
        {
            // Only the accepting path is counted, and the event is recorded before WindowResult
            // changes.
            BehaviorData.AddEventEX("HDTry", "VipButtonHD", "1");
            WindowResult = true;
        }

        private void RefusedCommandImp()
        {
            WindowResult = false;
        }
    }
}
