/*
 * Shows a step-by-step tour as an overlay window on top of an owner window. The overlay is sized
 * and placed over the owner's content and dimmed everywhere except a rounded hole around the
 * current step's target control, with a StepTip bubble placed on a canvas below that control. The
 * constructor sizes the overlay, and Loaded starts the first step. StartGuide cuts the hole and
 * InitHintControl positions the tip, then the tip's Next and Close events drive the remaining
 * steps or close the window. A device-connection event from DelegateHelper also closes the tour.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zenvitor.ZalveTec.Controls;
using Zenvitor.ZalveTec.Utils;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// GuideDialogWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GuideDialogWindow : Window
    {
        private IList<GuideModel> guides;
        /// <summary>
        /// Index of the next guide to show. StartGuide advances it after showing a step, so
        /// StepTip_OnNext treats currentStep - 1 as the step now on screen.
        /// </summary>
        private int currentStep;
        private StepTip stepTip;
        /// <summary>
        /// Element whose coordinate space is used both for the overlay bounds and for target
        /// positions. It is null when the owner's content is not a FrameworkElement.
        /// </summary>
        private readonly FrameworkElement coordinateRoot;

        /// <summary>
        /// Clip for the dimming border. It is kept across steps, and StartGuide rebuilds it from
        /// its previous value.
        /// </summary>
        private PathGeometry borderGeometry = new PathGeometry();

        public GuideDialogWindow(Window win, IList<GuideModel> guideList)
        {
            InitializeComponent();
            this.coordinateRoot = win.Content as FrameworkElement;
            this.Owner = win;
            guides = guideList;
            currentStep = 0;
            WindowStartupLocation = WindowStartupLocation.Manual;

            // Bounds are set here, before the window is shown, because the startup location is
            // manual.
            InitOverlayBounds(win);

            Closed += (s, e) => DelegateHelper.OnDeviceConnected -= StepTip_OnClosed;
            Loaded += (s, e) =>
            {
                if (guides != null && guides.Count > 0)
                {
                    StartGuide(guides[currentStep]);
                }
            };

        }

        private void InitOverlayBounds(Window ownerWindow)
        {
            // Only a laid-out content element has usable ActualWidth, ActualHeight and screen
            // position. Otherwise the owner window's own bounds are used.
            if (coordinateRoot != null && coordinateRoot.ActualWidth > 0 && coordinateRoot.ActualHeight > 0)
            {
                this.Width = coordinateRoot.ActualWidth;
                this.Height = coordinateRoot.ActualHeight;
                // PointToScreen returns device pixels, while Left and Top are in
                // device-independent units, so the point is mapped back through the composition
                // target. For example, at 150% scaling a screen point of (300, 150) becomes (200,
                // 100).
                var loc = coordinateRoot.PointToScreen(new Point(0, 0));
                var src = PresentationSource.FromVisual(coordinateRoot);
                if (src?.CompositionTarget != null)
                {
                    loc = src.CompositionTarget.TransformFromDevice.Transform(loc);
                }
                Left = loc.X;
                Top = loc.Y;
            }
            else
            {
                this.Height = ownerWindow.ActualHeight;
                this.Width = ownerWindow.ActualWidth;
                Left = ownerWindow.Left;
                Top = ownerWindow.Top;
            }
        }

        /// <summary>
        /// 高亮目标控件
        /// </summary>
        /// <param name="guide"></param>
        public void StartGuide(GuideModel guide)
        {
            var target = guide.UserControl;
            // The target must be a visual descendant of root for TransformToAncestor to succeed.
            // Because the overlay covers root, the result is the target's top-left corner in
            // overlay coordinates.
            FrameworkElement root = coordinateRoot ?? (FrameworkElement)target.Parent;
            var loc = target.TransformToAncestor(root).Transform(new Point(0, 0));

            var windowGeometry = new RectangleGeometry { Rect = new Rect(0, 0, Width, Height) };
            // Unioning with the full window rectangle first fills any hole cut for the previous
            // step, so after the Exclude below only the current target stays uncovered.
            borderGeometry = Geometry.Combine(borderGeometry, windowGeometry, GeometryCombineMode.Union, null);
            var targetGeometry = new RectangleGeometry { Rect = new Rect(loc.X, loc.Y, target.ActualWidth, target.ActualHeight), RadiusX = 4, RadiusY = 4 };
            borderGeometry = Geometry.Combine(borderGeometry, targetGeometry, GeometryCombineMode.Exclude, null);
            border.Clip = borderGeometry;

            InitHintControl(guide, loc);
           
            currentStep++;
        }

        private Point CalculateStepTipPosition(GuideModel guideModel, Point point, Size tipSize)
        {
            var userControlWidth = guideModel.UserControl.ActualWidth;
            var userControlHeight = guideModel.UserControl.ActualHeight;

            // The anchor is the target's horizontal centre, 8 px below its bottom edge. The tip's
            // top is then set 4 px above that anchor.
            var x = point.X + userControlWidth / 2;
            var y = point.Y + userControlHeight + 8;

            // With IsNear, the tip's left edge sits 10 px left of the anchor; otherwise its right
            // edge sits about 10 px right of it. Example: a target at (100, 50) sized 80x30 with a
            // tip 200 wide gives an anchor x of 140. IsNear then gives left 130; otherwise the
            // left is 140 - 190 = -50, which the clamp below raises to 16.
            var anchorOffset = guideModel.IsNear ? 10 : Math.Max(10, tipSize.Width - 10);

            double stepTipLeft = x - anchorOffset;
            double stepTipTop = y - 4;

            // 防止溢出左侧窗口
            if (stepTipLeft < 16)
                stepTipLeft = 16;
            // 防止溢出右侧窗口
            if (stepTipLeft + tipSize.Width > Width - 16)
                stepTipLeft = Math.Max(16, Width - tipSize.Width - 16);
            // 防止溢出顶部窗口
            if (stepTipTop < 16)
                stepTipTop = 16;
            // 防止溢出底部窗口
            if (stepTipTop + tipSize.Height > Height - 16)
                stepTipTop = Math.Max(16, Height - tipSize.Height - 16);

            return new Point(stepTipLeft, stepTipTop);
        }

        async void InitHintControl(GuideModel guideModel, Point point)
        {
            stepTip = new StepTip(guideModel);
            // The tip stays hidden until it has been measured and positioned, so it never appears
            // at the canvas origin.
            stepTip.Visibility = Visibility.Hidden;
            stepTip.HorizontalAlignment = HorizontalAlignment.Center;
            stepTip.OnNext += StepTip_OnNext;
            stepTip.OnClosed += StepTip_OnClosed;

            // A device connection closes the whole tour. Each step replaces the handler instead
            // of adding another, and Closed removes it.
            DelegateHelper.OnDeviceConnected -= StepTip_OnClosed;
            DelegateHelper.OnDeviceConnected += StepTip_OnClosed;
            canvas.Children.Add(stepTip);
            canvas.ClipToBounds = true;


            //Update layout
            await Task.Delay(50);
            // Measurement is bounded by the window less a 16 px margin on each side, the same
            // margins the clamps in CalculateStepTipPosition use.
            stepTip.Measure(new Size(Math.Max(0, Width - 32), Math.Max(0, Height - 32)));

            var position = CalculateStepTipPosition(guideModel, point, stepTip.DesiredSize);

            Canvas.SetLeft(stepTip, position.X);
            Canvas.SetTop(stepTip, position.Y);
            stepTip.Visibility = Visibility.Visible;
        }

        private void StepTip_OnClosed()
        {
            // Posted to the application dispatcher so the handler also works when the device event
            // is raised off the UI thread. The handler unhooks the device event before closing.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                DelegateHelper.OnDeviceConnected -= StepTip_OnClosed;
                Close();
            }));
        }

        private void StepTip_OnNext()
        {
            if (guides.Count == 0) return;
            // StartGuide has already advanced the index, so this is the step currently shown.
            var oldGuideModel = guides[currentStep - 1];

            // Reaching the count means Next was pressed on the last step. With two guides, index 0
            // is shown and currentStep becomes 1; Next shows index 1 and currentStep becomes 2;
            // Next again closes the window.
            if (guides.Count == currentStep)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Close();
                });
                return;
            }

            var guideModel = guides[currentStep];
            if (oldGuideModel != null)
            {
                // Removes the previous tip before StartGuide adds the next one to the canvas.
                canvas.Children.Clear();
            }

            if (guideModel != null)
            {
                StartGuide(guideModel);
            }
        }
    }
}
