using System;
using System.Windows;

namespace Zenvitor.ZalveTec.ViewModel
{
    /// <summary>
    /// The program's view model base: ChangeLang runs again whenever the language changes. The
    /// handler is held weakly, so a view model that is no longer used can still be collected.
    /// </summary>
    public class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase
    {
        public ViewModelBase()
        {
            WeakEventManager<Localization.Localization, EventArgs>.AddHandler(Localization.Localization.Instance, nameof(Localization.Localization.LanguageChanged), OnLanguageChanged);
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            ChangeLang();
        }

        /// <summary>
        /// Sets the view model's texts from the current language.
        /// </summary>
        protected virtual void ChangeLang()
        {
        }
    }
}
