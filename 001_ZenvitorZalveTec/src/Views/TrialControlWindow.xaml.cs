/*
 * Counts down a 180-second trial in a small window placed at the bottom-right of the primary
 * screen's work area, with an upgrade button that opens the purchase window. A one-second
 * DispatcherTimer updates the mm:ss text. When the count runs out, the timer stops, TimeoutReached
 * is raised once and the window closes. Closing the window early also stops the timer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Zenvitor.ZalveTec.Localization;

namespace Zenvitor.ZalveTec.Views
{
    public partial class TrialControlWindow : Window
    {
        private System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Seconds left to display. Each tick shows the value before decrementing it, so the first
        /// tick reads 03:00; the tick that reads 00:00 drives it to -1 and ends the trial, 181
        /// ticks in all.
        /// </summary>
        int TotalTime = 180;

        public event Action TimeoutReached;
        private bool _timeoutRaised = false;

        public TrialControlWindow()
        {
            InitializeComponent();
            BtnUpgrade.Content = LangEx.Get("upgradePro");

            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Interval = new TimeSpan(0, 0, 0, 1);
            timer.Start();
            this.Closing += TrialControlWindow_Closing;
        }

        private void TrialControlWindow_Closing(object sender, CancelEventArgs e)
        {
            timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            TimeSpan time = new TimeSpan(0, 0, 0, System.Convert.ToInt32(TotalTime));
            this.time.Text = time.Minutes.ToString().PadLeft(2, '0') + ":" + time.Seconds.ToString().PadLeft(2, '0');
            TotalTime--;
            if (TotalTime < 0)
            {
                timer.Stop();

                // 触发超时事件
                if (!_timeoutRaised)
                {
                    _timeoutRaised = true;
                    // Exceptions from subscribers are swallowed so that the window still closes.
                    try { TimeoutReached?.Invoke(); } catch { }
                }
                Close(); //Close window.
            }
        }

        private void ButtonEx_Click(object sender, RoutedEventArgs e)
        {
            Account.ShowPurchaseWindow(0, "controlUpgrade");

        }

        private double GetWidthLeftRight()
        {
            // Uses WinForms screen values in pixels. The result is the horizontal space outside
            // the working area, which is zero when nothing is docked on the left or right.
            return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;

        }

        private double GetHeightTopBottom()
        {
            return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double screenWidth = SystemParameters.WorkArea.Width;
            double screenHeight = SystemParameters.WorkArea.Height;
            //Check taskbar pos
            var taskbarPos = ScreenHelper.GetTaskBarPos();
            switch (taskbarPos)
            {
                case TaskBarPos.Left:
                case TaskBarPos.Right:
                {
                    // With the taskbar on the left or right, the window sits in the bottom-right
                    // corner of the work area.
                    Left = screenWidth - this.Width;
                    Top = screenHeight - this.Height;
                    break;
                }
                default:
                {
                        // Otherwise the pixel difference between the screen bounds and the working
                        // area, divided by the DPI scale factor, is added. Example: a 1920x1040
                        // work area in 1920x1080 bounds at scale 1.0 with a 300x200 window gives
                        // Left = 1620 and Top = 840 + 40 = 880.
                        Left = screenWidth - this.Width + GetWidthLeftRight() / DpiHelper.DpiScaleFactorX;
                        Top = screenHeight - this.Height + GetHeightTopBottom() / DpiHelper.DpiScaleFactorY;
                    break;
                }

            }
        }
    }
}
