namespace Zenvitor.ZalveTec.ViewModel
{
    /// <summary>
    /// Holds the main window's view model. Main is created on first use, because MainViewModel
    /// needs MainWindow.Instance, which is set only in the window's constructor.
    /// </summary>
    public class ViewModelLocator
    {
        public static ViewModelLocator Instance { get; } = new ViewModelLocator();

        private MainViewModel main;

        public MainViewModel Main
        {
            get
            {
                if (main == null)
                    main = new MainViewModel();
                return main;
            }
        }
    }
}
