/*
 * Main application window: on construction it sizes itself to the screen, binds the window
 * commands, hands its frame and expander to the navigation and sidebar helpers, localizes the tray
 * menu and may show a login tip that a 10-second timer closes. The sidebar is the "workspace" grid
 * column, opened and closed by the "showColumn" and "hideColumn" storyboards, and every check for
 * its state treats a width of zero as hidden. Tray menu handlers restore and raise the window, set
 * it topmost, check for updates, restart or exit. Once content has rendered, the passport UI gets
 * the real window handle and a silent update check runs after a one-second delay. Other code
 * reaches the window through the static Instance set in the constructor.
 */
using Zenvitor.ZalveTec;
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.Localization;
using Zenvitor.ZalveTec.ViewModel;
using Zenvitor.ZalveTec.Views.PhoneWindows;
using Zenvitor.CommUtilities.Native;
using Zenvitor.CommUtilities.Native.Passport;
using log4net;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using FormsScreen = System.Windows.Forms.Screen;
using WinFormsMenuItem = System.Windows.Forms.ToolStripMenuItem;

namespace ZalveTec
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Assigned in the constructor, so it refers to the most recently constructed window.
        /// </summary>
        public static MainWindow Instance { get; private set; }
        public static ParentWindow miraParentWindow;

        private static readonly ILog log = LogManager.GetLogger(typeof(MainWindow));
        private IntPtr handle = IntPtr.Zero;
        public IntPtr Handle
        {
            get
            {
                // WindowInteropHelper returns IntPtr.Zero until the window's source exists, so the
                // field is cached only once a nonzero handle is read; before that, every call
                // retries.
                return this.handle == IntPtr.Zero ? this.handle = new WindowInteropHelper(this).Handle : this.handle;
            }
        }

        private System.Windows.Threading.DispatcherTimer loginPopTimer = new System.Windows.Threading.DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();
            // Ten seconds after StartTips starts the timer, its Tick calls EndTips and closes the
            // login popup.
            loginPopTimer.Interval = new TimeSpan(0, 0, 10);
            loginPopTimer.Tick += LoginPopTimer_Tick;
            // StartTips runs before Instance is set, which is fine because it only touches this
            // window's own members.
            StartTips();

            Instance = this;

            // SystemParameters values are in device-independent units, so this caps the height at
            // the primary screen's height in the same units as Height.
            MaxHeight = SystemParameters.PrimaryScreenHeight;

            // GetWorkspaceItem casts DataContext back to MainViewModel; a different DataContext
            // makes it return null.
            DataContext = ViewModelLocator.Instance.Main;
            Topmost = AppSettings.Topmost;

            // These bindings give the SystemCommands used by the custom title-bar buttons a
            // handler.
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, (_, __) => SystemCommands.CloseWindow(this)));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, (_, __) => SystemCommands.MinimizeWindow(this)));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, (_, __) => SystemCommands.MaximizeWindow(this)));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, (_, __) => SystemCommands.RestoreWindow(this)));

            NavigationServiceHelper.InitService(this.frameMgr);
            ExpanderHelper.InitExpander(this.expThin);

            // Localizes the tray items now and again on each language change.
            this.UpdateNotifyMenuItem();
            Zenvitor.ZalveTec.Localization.Localization.Instance.LanguageChanged += (s, e) => this.UpdateNotifyMenuItem();
            this.LayoutWindow();

            // Opens the sidebar with PinCode selected; ShowWorkspace does nothing if the column is
            // already open.
            this.ShowWorkspace(FrameType.PinCode);

            if (!AppSettings.IsFirstLanuch)
                NavigationServiceHelper.NavigateToPage(FrameType.PinCode, false, 0);

            Account.PassportActivatedStatusChanged += Account_PassportActivatedStatusChanged;

            // For the expand version the sidebar just opened is collapsed at once; HideWorkspace
            // removes the show storyboard so the zero width holds.
            if (AppSettings.IsExpandVersion)
                this.HideWorkspace();
        }

        private void Account_PassportActivatedStatusChanged()
        {
            // On deactivation both resolution indexes are reset to these values; on activation the
            // cast library's maximum device count is set to 4.
            if (!Account.IsActived)
            {
                AppSettings.AirPlayResolutionIndex = 0;
                AppSettings.PcMirrorResolutionIndex = 1;
            }
            if (Account.IsActived)
            {
                WXCastLib.WXSetMaxDeviceCount(4);
            }
        }

        private void LoginPopTimer_Tick(object sender, EventArgs e)
        {
            this.EndTips();
        }

        public void StartTips()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The tip shows only when this is not the first launch and the user is not logged
                // in; otherwise the timer never starts.
                if (!AppSettings.IsFirstLanuch && !Account.IsLogged)
                {
                    this.loginPopTimer.Start();
                    this.loginPop.IsOpen = true;
                }
            });
        }

        public void EndTips()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.loginPopTimer.Stop();
                loginPop.IsOpen = false;

            });
        }

        /// <summary>
        /// show the workspace, select default workspace item
        /// </summary>
        /// <param name="type"></param>
        public void ShowWorkspace(FrameType type)
        {
            // Invoke runs synchronously on the UI thread, so callers on other threads may use
            // this; the null check skips it when no Application exists.
            Application.Current?.Dispatcher.Invoke(delegate
            {
                // Selection is set only when opening from zero width; if the sidebar is already
                // open, the requested type is not selected.
                if (workspace.Width == new GridLength(0))
                {
                    (FindResource("showColumn") as Storyboard).Begin();
                    ViewModelLocator.Instance.Main.SetWorkspaceSelected(type);
                }
            });
        }

        /// <summary>
        /// show or closer the sidebar
        /// </summary>
        public void ShowOrCloseWorkspace()
        {
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                // A zero-width column is opened, and any other width is closed, so a call during
                // an animation acts on the current width.
                if (workspace.Width == new GridLength(0))
                {
                    var rb = FindResource("showColumn") as Storyboard;
                    rb.Begin();
                    return;
                }

                var hc = FindResource("hideColumn") as Storyboard;
                hc.Begin();
            });
        }

        public void HideWorkspace()
        {
            Application.Current.Dispatcher?.Invoke(() =>
            {
                // A begun storyboard holds the column width; removing it lets the width below
                // apply.
                (FindResource("showColumn") as Storyboard).Remove();
                workspace.Width = new GridLength(0);
            });
        }

        /// <summary>
        /// close the sidebar
        /// </summary>
        public void CloseWorkspace()
        {
            Application.Current.Dispatcher?.Invoke(() =>
            {
                // Plays the hide animation whatever the current width is.
                var rb = FindResource("hideColumn") as Storyboard;
                rb.Begin();
            });
        }

        public bool IsSidebarShow()
        {
            // Any nonzero width, including a partly animated one, counts as shown.
            return workspace.Width != new GridLength(0);
        }


        /// <summary>
        /// get the UI element of the sidebar function item from the sidebar function lis
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public FrameworkElement GetWorkspaceItem(FrameType type)
        {
            try
            {
                // Returns null when the view model, its list or a matching FrameTypeTag is
                // missing.
                var item = (this.DataContext as MainViewModel)?.WorkSpaceList?.FirstOrDefault(o => o.FrameTypeTag == type);
                if (item == null || this.workspaceList == null)
                {
                    return null;
                }
                
                // ScrollIntoView plus both UpdateLayout calls make the list generate a container
                // for the item; an item still off screen in a virtualized list may have none, and
                // ContainerFromItem would return null.
                this.workspaceList.ScrollIntoView(item);

                UpdateLayout();
                this.workspaceList.UpdateLayout();
                
                return this.workspaceList.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            }
            catch
            {
                // Any exception is turned into null, so callers must handle null either way.
                return null;
            }
        }

        private void LayoutWindow()
        {
            const double ratio = 0.7;
            const double windowRatio = 1.6172506738544474;
            double preHeight;
            double curWidth;

            // The screen holding the window supplies the working area, which is in pixels and is
            // divided by the DPI factors to compare with the window's size in device-independent
            // units.
            var screen = FormsScreen.FromHandle(this.handle);

            var dpiFactorX = DpiHelper.DpiScaleFactorX;
            var dpiFactorY = DpiHelper.DpiScaleFactorY;
            // The window is resized only if it is wider or taller than the working area; otherwise
            // its XAML size stays.
            if (this.Width > screen.WorkingArea.Width / dpiFactorX || this.Height > screen.WorkingArea.Height / dpiFactorY)
            {
                // Landscape working areas (wider than high) take this branch; the others take the
                // portrait branch.
                if ((double)screen.WorkingArea.Width / screen.WorkingArea.Height > 1)
                {
                    // For a 1920x1040 working area at factor 1: height 1040*0.7 = 728, width
                    // 728*1.6172... ≈ 1177.4, which fits inside 1920, so no fallback.
                    preHeight = screen.WorkingArea.Height * ratio / dpiFactorY;
                    curWidth = preHeight * windowRatio;

                    // If the height-based width is too wide, width is taken as 70% of the working
                    // width instead and the height is derived from it.
                    if (curWidth > screen.WorkingArea.Width / dpiFactorX)
                    {
                        curWidth = screen.WorkingArea.Width * ratio / dpiFactorX;
                        preHeight = curWidth / windowRatio;
                    }
                }
                else
                {
                    // For a 1080x1880 working area at factor 1: width 1080*0.7 = 756, height
                    // 756/1.6172... ≈ 467.5; 467.5+60 is below 1880, so these stand.
                    curWidth = screen.WorkingArea.Width * ratio / dpiFactorX;
                    preHeight = curWidth / windowRatio;

                    // The height check adds 60 to the derived height before comparing; if it still
                    // overflows, the size is recomputed from 70% of the working height.
                    if (preHeight + 60 > screen.WorkingArea.Height / dpiFactorY)
                    {
                        preHeight = screen.WorkingArea.Height * ratio / dpiFactorY;
                        curWidth = preHeight * windowRatio;
                    }
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    mw.Width = curWidth;
                    mw.Height = preHeight;
                });
            }
        }

        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be pressed, which this MouseLeftButtonDown handler
            // guarantees.
            this.DragMove();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // By the time content has rendered the window has its source, so Handle gives the real
            // HWND for the passport UI.
            Passport.UIInit(this.Handle, false);

            log.Info("Start checkup silent");

            if (!AppSettings.IsFirstLanuch)
            {
                // StartNew with an async lambda is not awaited, so the update check runs in the
                // background one second later without delaying startup.
                Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(1000);
                    Updater.CheckSilent();
                });

                Account.ShowPromoteLocal(1);
            }

            AppSettings.UpBehaviorData();
            BehaviorData.AddEventEX("StartLetsView", "exposeHomePage", "1");
        }

        private void UpdateNotifyMenuItem()
        {
            // Items are matched by Name; items with other names keep their text.
            foreach (WinFormsMenuItem item in this.notifyArea.StripMenuItems)
            {
                switch (item.Name)
                {
                    case "notifyExit":
                        Application.Current.Dispatcher.Invoke(() => item.Text = LangEx.Get("Exit"));
                        break;
                    case "showMain":
                        Application.Current.Dispatcher.Invoke(() => item.Text = LangEx.Get("ShowMain"));
                        break;
                    case "notifyTopmost":
                        Application.Current.Dispatcher.Invoke(() => item.Text = LangEx.Get("Topmost"));
                        break;
                    case "notifyCheckUpdate":
                        Application.Current.Dispatcher.Invoke(() => item.Text = LangEx.Get("Update"));
                        break;
                    case "notifyRestart":
                        Application.Current.Dispatcher.Invoke(() => item.Text = LangEx.Get("CheckResume"));
                        break;
                }
            }
        }

        private void NotifyArea_MouseClick(object sender, MouseButtonEventArgs e)
        {
            // Restoring from minimized needs ShowInTaskbar turned back on before the state change.
            if (this.mw.WindowState == WindowState.Minimized)
            {
                this.ShowInTaskbar = true; // When the program is minimized, the program cannot be displayed from the taskbar, disabled by default (false)
                this.WindowState = WindowState.Normal;
            }

            this.Activate(); // the window will flicker at the top if you keep clicking on the tray, which can be covered by the calling the activation method of codes below.

            // LetsView will hide behind other windows after minimized
            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms633545(v=vs.85).aspx
            //   SWP_NOSIZE 0x0001
            //   SWP_NOMOVE 0X0002
            bool success = WINAPI.SetWindowPos(this.Handle, 0, 0, 0, 0, 0, 0x0002 | 0x0001);
            MainWindow.log.InfoFormat("setwinpos :{0}", success);

        }

        private void ShowMain_Click(object sender, EventArgs e)
        {
            // Same restore-and-raise steps as a tray icon click.
            if (this.mw.WindowState == WindowState.Minimized)
            {
                this.ShowInTaskbar = true; // When the program is minimized, the program cannot be displayed from the taskbar, disabled by default (false)
                this.WindowState = WindowState.Normal;
            }

            this.Activate(); // the window will flicker at the top if you keep clicking on the tray, which can be covered by the calling the activation method of codes below.

            // LetsView will hide behind other windows after minimized
            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms633545(v=vs.85).aspx
            //   SWP_NOSIZE 0x0001
            //   SWP_NOMOVE 0X0002
            bool success = WINAPI.SetWindowPos(this.Handle, 0, 0, 0, 0, 0, 0x0002 | 0x0001);
            MainWindow.log.InfoFormat("setwinpos :{0}", success);
        }

        private void NotifyTopmost_Click(object sender, EventArgs e)
        {
            // Only sets topmost; nothing in this handler turns it off.
            this.mw.Topmost = true;
        }

        private void NotifyCheckUpdate_Click(object sender, EventArgs e)
        {
            Updater.Check();
        }

        private void NotifyRestart_Click(object sender, EventArgs e)
        {
            // Shutdown is asynchronous in WPF, so the new process starts while this one is still
            // ending; the argument makes it wait for this one to end.
            Application.Current.Shutdown();
            Process.Start(Application.ResourceAssembly.Location, App.RestartArgument);
        }

        private void OnMenuItemExitClick(object sender, EventArgs e)
        {
            // Restoring before Close lets Activate and the close run on a normal window.
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }

            // Set before Close so it is already true while the closing runs.
            AppSettings.NeedExitDirect = true;

            this.Activate();
            this.Close();
        }

        private void mw_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Releases touch captures held by the tray area before the window closes.
            this.notifyArea.ReleaseAllTouchCaptures();
        }

        private void mw_StateChanged(object sender, EventArgs e)
        {
            Window window = sender as Window;
            // On a return to Normal, child windows owned by this handle are reactivated; a failure
            // is logged and not rethrown.
            if (window.WindowState == WindowState.Normal)
            {
                try
                {
                    WindowManager.ActivateAllChildWindow(MainWindow.Instance.Handle);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Activate mainwindow child error! {0}", ex.Message);
                }
            }
        }


        /// <summary>
        /// action for community button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void communityBtn_Click(object sender, RoutedEventArgs e)
        {
            //add count
            BehaviorData.AddCount("community", 1);

            //if current language is Chinese, let user choose method which way they want to access community
            if (AppSettings.IsChineseSimplified)
            {
                // For Simplified Chinese the popup offers the ways to reach the community, and
                // Discord is not opened directly.
                this.communityPop.IsOpen = true;
                return;
            }

            //close the pop
            if (this.communityPop.IsOpen)
            {
                // Closes a popup left open, for example after a language change, before opening
                // Discord.
                this.communityPop.IsOpen = false;
            }

            //open the community
            Urls.OpenDiscord();
        }
    }
}
