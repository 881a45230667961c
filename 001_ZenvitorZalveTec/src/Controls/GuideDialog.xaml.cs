/*
 * Walks the user through a list of target controls one at a time over the main window. ShowDialog
 * opens the guide as a modal overlay, and Loaded starts at the first item. Each step clips a hole
 * around its target out of the dim border and places a StepTip beside it. A Next from the tip, or
 * a click inside the hole, advances to the next item. Past the last item, or when the tip closes
 * or a device connects, the guide ends through ButtonRight_Click with an OK result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenvitor.ZalveTec.Controls
{
    /// <summary>
    /// GuideDialog.xaml 的交互逻辑
    /// </summary>
    public partial class GuideDialog : Dialog
    {
        private IList<GuideModel> guides;
        /// <summary>
        /// The clip of the dim border is rebuilt on each step from the full dialog rectangle minus
        /// the current target.
        /// </summary>
        private PathGeometry borderGeometry = new PathGeometry();
        private int currentStep;
        private StepTip stepTip;

        public static void ShowDialog(IList<GuideModel> guides)
        {
            // Runs on the UI thread and blocks there until the guide closes. isTrans is true, so
            // LoadUI adds no dark backdrop of its own.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Dialog.ModalInvoke(new GuideDialog(guides), () =>
                {
                }, true);
            }));
        }

        public GuideDialog(IList<GuideModel> guides)
        {
            this.guides = guides;

            this.InitializeComponent();

            this.Loaded += GuideDialog_Loaded;
        }

        private void GuideDialog_Loaded(object sender, RoutedEventArgs e)
        {
            currentStep = 0;
            this.Width = Application.Current.MainWindow.ActualWidth;
            this.Height = Application.Current.MainWindow.ActualHeight;
            // The dialog is sized to the main window, in whose coordinates the target positions
            // are measured. The list needs at least one item here.
            StartGuide(this.guides[currentStep]);
        }

        public void StartGuide(GuideModel guide)
        {
            FrameworkElement con = guide.UserControl;
            var window = Window.GetWindow(con);
            // The top-left of the target in its window's coordinates is used both for the hole and
            // for placing the tip.
            var point = con.TransformToAncestor(window).Transform(new Point(0, 0));
            //截掉背景层
            var conrectGeometry = new RectangleGeometry();
            conrectGeometry.Rect = new Rect(0, 0, this.Width, this.Height);
            // The union with the full rectangle first refills any earlier hole, so only the
            // current target stays cut out.
            borderGeometry = Geometry.Combine(borderGeometry, conrectGeometry, GeometryCombineMode.Union, null);

            //截掉控件区域
            var buttonRectGeometry = new RectangleGeometry();
            buttonRectGeometry.Rect = new Rect(point.X, point.Y, con.ActualWidth, con.ActualHeight);
            buttonRectGeometry.RadiusX = 4;
            buttonRectGeometry.RadiusY = 4;
            // Example: a target at (100, 50) sized 80 by 30 leaves a round-cornered hole from
            // (100, 50) to (180, 80), where the border is not drawn.
            borderGeometry = Geometry.Combine(borderGeometry, buttonRectGeometry, GeometryCombineMode.Exclude, null);
            this.border.Clip = borderGeometry;

            InitHintControl(guide, point);

            // The counter advances after the step is shown, so StepTip_OnNext finds the shown item
            // at currentStep - 1.
            currentStep++;
        }

        private async void InitHintControl(GuideModel guideModel, Point point)
        {
            stepTip = new StepTip(guideModel);
            stepTip.Visibility = System.Windows.Visibility.Hidden;
            stepTip.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            stepTip.OnNext += StepTip_OnNext;
            stepTip.OnClosed += StepTip_OnClosed;
            // A static event, so a device connection ends the guide. Each step replaces the
            // handler instead of adding another, and the guide's end removes it.
            Zenvitor.ZalveTec.Utils.DelegateHelper.OnDeviceConnected -= StepTip_OnClosed;
            Zenvitor.ZalveTec.Utils.DelegateHelper.OnDeviceConnected += StepTip_OnClosed;
            this.canvas.Children.Add(stepTip);
            this.canvas.ClipToBounds = true;
            // The tip stays hidden in the canvas for 50 ms before it is placed and shown. The
            // method returns to its caller at this await.
            await Task.Delay(50);
            if(guideModel.GuideType == StepTip.TipType.top)
            {
                // With the target above, a top tip goes at (100, 80), under the target's left
                // edge. Any other type goes at (180, 80), below and to the right of the target.
                Canvas.SetLeft(stepTip, point.X);
                Canvas.SetTop(stepTip, point.Y + guideModel.UserControl.ActualHeight);
            }
            else
            {
                Canvas.SetLeft(stepTip, point.X + guideModel.UserControl.ActualWidth);
                Canvas.SetTop(stepTip, point.Y + guideModel.UserControl.ActualHeight);
            }
            stepTip.Visibility = System.Windows.Visibility.Visible;
        }

        private void StepTip_OnClosed()
        {
            Zenvitor.ZalveTec.Utils.DelegateHelper.OnDeviceConnected -= StepTip_OnClosed;
            ButtonRight_Click(this, null);
        }

        private void StepTip_OnNext()
        {
            if(guides.Count == 0)
                return;

            var preGuide = guides[currentStep - 1];
            // With three items, currentStep is 3 after the third is shown, so the next call ends
            // the guide.
            if(guides.Count == currentStep)
            {
                EndStep();
                return;
            }

            var guide = guides[currentStep];
            if(preGuide != null)
            {
                // Clearing the canvas removes the previous StepTip before the next one is added.
                this.canvas.Children.Clear();
            }
            if(guide != null)
            {
                this.StartGuide(guide);
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var point = e.GetPosition(border);
            // The clip covers everything except the hole, so only a click inside the highlighted
            // target advances. Clicks on the dim area do nothing.
            if(!this.border.Clip.FillContains(point, 0, ToleranceType.Relative))
            {
                StepTip_OnNext();
            }
        }

        public void EndStep()
        {
            Zenvitor.ZalveTec.Utils.DelegateHelper.OnDeviceConnected -= StepTip_OnClosed;
            ButtonRight_Click(this, null);
        }
    }

    /// <summary>
    /// Holds the data for one guide step. UserControl must sit in a window with an actual size, and
    /// GuideType picks where the tip goes.
    /// </summary>
    public class GuideModel
    {
        public Boolean IsNear { get; set; }

        private FrameworkElement userControl;

        public FrameworkElement UserControl
        {
            get { return userControl; }
            set
            {
                userControl = value;
            }
        }

        public String TipText { get; set; }

        public String SecondTip { get; set; }

        public int Step { get; set; }

        public int TotalStep { get; set; }

        public ImageSource ButtonContent { get; set; }

        public ImageSource ButtonPress { get; set; }

        public bool ShowCheckbox { get; set; }

        public bool ShowQrCodeGrid { get; set; }

        public bool ShowHyper { get; set; }

        public bool ShowHelpHyper { get; set; }

        public bool CanDirectClose { get; set; }

        public StepTip.TipType GuideType { get; set; }

        public ImageSource AndroidQRImage { get; set; }

        public ImageSource IOSQRImage { get; set; }

        public ImageSource HyperImage { get; set; }
    }
}
