/*
 * Mirror window for one casting session: the constructor guesses a size from the reported frame,
 * hosts a WinForms ContentPanel for the engine to draw into, and routes every toolbar view-model
 * event to a window action. On Loaded it measures the border (chrome), shows the toolbar and fits
 * the window to the video. Frame size, quarter-turn rotation and the cropped render rectangle
 * together give DisplayAspect, which both FitToVideo and the drag handler use; the adjustingSize
 * flag marks the code's own size writes so the drag handler leaves them alone. Overlay windows are
 * repositioned after every move, resize or state change through PlaceOverlays. On Closed the
 * window unsubscribes, stops any recording, leaves ParentWindowMgr and, unless CloseBySession was
 * used, stops the stream on a worker thread.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using log4net;
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.Edit;
using Zenvitor.ZalveTec.Localization;
using Zenvitor.ZalveTec.Utils;
using Zenvitor.ZalveTec.ViewModel;

namespace Zenvitor.ZalveTec.Views.PhoneWindows
{
    /// <summary>
    /// The window that shows one received screen. The casting engine draws into a native child
    /// window (GetContentHandle); the window keeps the video's aspect, follows the size the
    /// engine reports, and owns the toolbar and the drawing layer, which are separate top-level
    /// windows because WPF cannot draw over the child window. Closing it ends the session.
    /// </summary>
    public partial class ParentWindow : Window
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ParentWindow));

        // The save settings are 1-based indexes into these lists, in SettingHelper's order.
        private static readonly string[] PictureFormats = { "jpg", "png" };
        /// <summary>
        /// Kept in step with PictureFormats: one index picks both the file extension and the
        /// encoder passed to Bitmap.Save.
        /// </summary>
        private static readonly ImageFormat[] PictureImageFormats = { ImageFormat.Jpeg, ImageFormat.Png };
        /// <summary>
        /// Indexed through FormatIndex from VideoFormatIndex; the chosen string is both the file
        /// extension and the save dialog filter.
        /// </summary>
        private static readonly string[] VideoFormats = { "mp4", "mov", "flv" };
        /// <summary>
        /// Value of PictureSaveModeIndex that sends a screenshot to the clipboard; any other value
        /// saves a file.
        /// </summary>
        private const int PictureToClipboard = 2;
        /// <summary>
        /// Value of VideoSaveModeIndex that asks for the recording path with a save dialog.
        /// </summary>
        private const int VideoAskPath = 2;
        private const int RecordFps = 30;

        /// <summary>
        /// Session id used in every engine call and in ParentWindowMgr; engine size reports
        /// carrying another id are ignored.
        /// </summary>
        private readonly int connectId;
        /// <summary>
        /// -1 when WXCastServiceMgr had no device for the id; passed unchanged to
        /// SetPreviewQuality.
        /// </summary>
        private readonly int deviceType;
        private readonly ContentPanel contentPanel;
        private readonly ToolBarWindowViewModel toolBarViewModel;
        private readonly ToolBarWindow toolBar;
        /// <summary>
        /// Ticks once a second to refresh the toolbar's elapsed time; started by StartRecord and
        /// stopped by StopRecord.
        /// </summary>
        private readonly DispatcherTimer recordTimer;
        /// <summary>
        /// Made on the first ChangePainting and afterwards only shown and hidden; null until then,
        /// so undo, clear and colour changes do nothing to it before that.
        /// </summary>
        private PaintLayerWindow paintLayer;
        private DateTime recordStart;

        /// <summary>
        /// Frame size in pixels as last reported; a zero or negative value makes DisplayAspect
        /// return 0, which turns off fitting and aspect keeping.
        /// </summary>
        private int videoWidth;
        private int videoHeight;
        // Quarter turns set by the rotate button.
        private int rotation;
        // The part of the frame that is shown, as fractions of the frame.
        private Rect renderRect = new Rect(0, 0, 1, 1);
        /// <summary>
        /// Window size minus the host's size, measured once on Loaded; added to a video-area size
        /// to get the window size.
        /// </summary>
        private double chromeWidth;
        private double chromeHeight;
        /// <summary>
        /// True only while this code writes Width or Height, so ParentWindow_SizeChanged skips its
        /// aspect correction during those writes.
        /// </summary>
        private bool adjustingSize;
        /// <summary>
        /// Set by CloseBySession so the Closed handler does not stop a stream that has already
        /// ended.
        /// </summary>
        private bool closedBySession;
        /// <summary>
        /// Set first in the Closed handler; dispatcher callbacks queued earlier and the screenshot
        /// after its delay check it and do nothing once it is set.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// Only Normal or Maximized is stored, so a window that was not maximised comes back Normal
        /// when fullscreen ends.
        /// </summary>
        private WindowState stateBeforeFullscreen;
        /// <summary>
        /// Colour of the current palette entry, kept so that a drawing layer made later starts with
        /// it.
        /// </summary>
        private Color brushColor;

        public ParentWindow(int connectId, int width, int height)
        {
            // Frame size and device are read before any handler is attached; FitToVideo is not
            // called here because it needs IsLoaded, so the exact fit waits for Loaded.
            InitializeComponent();
            this.connectId = connectId;
            videoWidth = width;
            videoHeight = height;
            Title = ConnectMgr.GetCurrentDeviceName(connectId);
            var device = WXCastServiceMgr.GetConnectDevice(connectId);
            deviceType = device != null ? device.Type : -1;
            // First guess of 600 units high with the width from the frame's aspect, e.g. 1080x1920
            // gives 600 x 337.5; a non-positive size leaves the size set in XAML.
            if (width > 0 && height > 0)
            {
                Height = 600;
                Width = 600.0 * width / height;
            }

            contentPanel = new ContentPanel();
            // Keys pressed while the native panel has focus are handled by this WinForms handler,
            // which sends Escape to the same EscapeFullscreen as the window's PreviewKeyDown.
            contentPanel.KeyDown += ContentPanel_KeyDown;
            host.Child = contentPanel;

            toolBarViewModel = new ToolBarWindowViewModel();
            // Preview quality is offered only when WXCastServiceMgr knows the device for this
            // session.
            toolBarViewModel.IsSupportPreview = device != null;
            toolBarViewModel.TrialBtnIcon = ImageResFileHelper.GetMulianSvgImage("trialVipIcon");
            toolBarViewModel.TrialButtonContentStr = LangEx.Get("freeTrial");
            toolBarViewModel.TrialButtonToolTip = LangEx.Get("upgradePro");
            // Runs before any drawing layer exists, so it only sets the toolbar ring colours and
            // brushColor.
            ApplyPaintColor(toolBarViewModel.ColorSelectedIndex);
            toolBarViewModel.TopMostChangeEventHandler += (s, e) => ToggleTopMost();
            toolBarViewModel.CloseWindowEventHandler += (s, e) => { BehaviorData.AddClose(); Close(); };
            toolBarViewModel.MaxSizeWindowEventHandler += (s, e) => WindowState = WindowState.Maximized;
            toolBarViewModel.FullscreenWindowEventHandler += (s, e) => EnterFullscreen();
            toolBarViewModel.ExitFullOrMaxEventHandler += (s, e) => ExitFullOrMax();
            toolBarViewModel.MinSizeWindowEventHandler += (s, e) => { WindowState = WindowState.Minimized; BehaviorData.AddMinScreen(); };
            toolBarViewModel.RotateWindowEventHandler += (s, e) => Rotate();
            toolBarViewModel.StartRecEventHandler += (s, e) => StartRecord();
            toolBarViewModel.StopRecEventHandler += (s, e) => StopRecord();
            toolBarViewModel.ShotCutEventHandler += (s, e) => ScreenShot();
            toolBarViewModel.EdgedWindowEventHandler += (s, e) => ChangeBlackEdge();
            toolBarViewModel.TrialWindowEventHandler += (s, e) => Account.ShowPurchaseWindow(0, "mirrorWindow");
            // The sender carries the chosen quality index as a boxed int.
            toolBarViewModel.VideoQualityChangedEventHandler += (s, e) => ChangeVideoQuality((int)s);
            toolBarViewModel.PaintWindowEventHandler += (s, e) => ChangePainting();
            toolBarViewModel.PaintColorEventHandler += (s, e) => ApplyPaintColor(toolBarViewModel.ColorSelectedIndex);
            // The sender carries the newly chosen palette index as a boxed int.
            toolBarViewModel.PaintColorChangedEventHandler += (s, e) => { ApplyPaintColor((int)s); BehaviorData.AddColorSelected((int)s); };
            // Undo and clear do nothing to the drawing while no layer exists, yet BehaviorData is
            // still called.
            toolBarViewModel.PaintBackEventHandler += (s, e) => { paintLayer?.Undo(); BehaviorData.AddDrawingUndo(); };
            toolBarViewModel.PaintClearEventHandler += (s, e) => { paintLayer?.Clear(); BehaviorData.AddDrawingClear(); };
            toolBar = new ToolBarWindow(toolBarViewModel);
            // A change in the toolbar's width needs a new centred position.
            toolBar.SizeChanged += (s, e) => PlaceOverlays();

            recordTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            // Elapsed time since recordStart, e.g. 75 seconds shows as "00:01:15".
            recordTimer.Tick += (s, e) => toolBarViewModel.RecordTime = (DateTime.Now - recordStart).ToString(@"hh\:mm\:ss");

            // A static event keeps a reference to this window; the Closed handler removes it
            // again.
            DelegateHelper.OnReportWindowChanged += OnReportWindowChanged;
            Loaded += ParentWindow_Loaded;
            SizeChanged += ParentWindow_SizeChanged;
            LocationChanged += (s, e) => PlaceOverlays();
            StateChanged += (s, e) => UpdateWindowState();
            // Escape only ends fullscreen; it does nothing in other states.
            PreviewKeyDown += (s, e) => { if (e.Key == Key.Escape) EscapeFullscreen(); };
            Closed += ParentWindow_Closed;
        }

        /// <summary>
        /// The native window the engine draws the received screen into.
        /// </summary>
        public IntPtr GetContentHandle()
        {
            return contentPanel.Handle;
        }

        public void ActivateWindow()
        {
            // A minimised window is restored first, because Activate alone does not restore it.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        public void ToggleTopMost()
        {
            Topmost = !Topmost;
            // The toolbar state is mirrored so its button matches the window.
            toolBarViewModel.IsTopmosted = Topmost;
        }

        public void ToggleFullScreen()
        {
            // The choice follows the view-model flag, not WindowState, since fullscreen and
            // maximised both use WindowState.Maximized.
            if (toolBarViewModel.IsFullscreen)
            {
                ExitFullscreen();
            }
            else
            {
                EnterFullscreen();
            }
        }

        /// <summary>
        /// Closes the window after its session has ended, so the session is not stopped again.
        /// </summary>
        public void CloseBySession()
        {
            // The flag must be set before Close, because the Closed handler reads it.
            closedBySession = true;
            Close();
        }

        /// <summary>
        /// Captures the video area from the screen (with any drawing over it, without the
        /// toolbar) into SavePicDir, or onto the clipboard when the setting asks for it.
        /// </summary>
        public async void ScreenShot()
        {
            // A minimised window has nothing on screen to copy, since the capture reads screen
            // pixels.
            if (WindowState == WindowState.Minimized || isClosed)
            {
                return;
            }
            // The toolbar is a separate top-level window over the video, so it is hidden before
            // the capture; the 100 ms delay gives the screen time to repaint without it.
            toolBar.Visibility = Visibility.Hidden;
            try
            {
                await Task.Delay(100);
                // The window may have closed during the await.
                if (isClosed)
                {
                    return;
                }
                // The panel's client area in screen pixels; CopyFromScreen copies whatever is
                // visible there, so a drawing layer on top is included.
                System.Drawing.Rectangle area = contentPanel.RectangleToScreen(contentPanel.ClientRectangle);
                using (var bitmap = new System.Drawing.Bitmap(area.Width, area.Height))
                {
                    using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        graphics.CopyFromScreen(area.Location, System.Drawing.Point.Empty, area.Size);
                    }
                    if (AppSettings.PictureSaveModeIndex == PictureToClipboard)
                    {
                        System.Windows.Forms.Clipboard.SetImage(bitmap);
                    }
                    else
                    {
                        // For example, PicturFormatIndex 2 gives index 1, that is "png" with
                        // ImageFormat.Png; 0 or a value past the end is clamped.
                        int index = FormatIndex(AppSettings.PicturFormatIndex, PictureFormats.Length);
                        bitmap.Save(NewFilePath(AppSettings.SavePicDir, PictureFormats[index]), PictureImageFormats[index]);
                    }
                }
                // Reached only when the copy and the save or clipboard step succeeded.
                BehaviorData.AddScreenShot();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("screenshot of {0} failed: {1}", connectId, ex.Message);
            }
            finally
            {
                // The toolbar comes back after success or failure, unless the window closed in the
                // meantime.
                if (!isClosed)
                {
                    toolBar.Visibility = Visibility.Visible;
                }
            }
        }

        private void ParentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Chrome is measured once, here, when the first layout has run; later size
            // calculations assume this border, and fullscreen's borderless state is skipped by
            // them because it is not Normal.
            chromeWidth = ActualWidth - host.ActualWidth;
            chromeHeight = ActualHeight - host.ActualHeight;
            // Owned by the window so it stays above it and follows it when minimised or closed.
            toolBar.Owner = this;
            toolBar.Show();
            // IsLoaded is now true, so this is the first call that actually resizes.
            FitToVideo();
            PlaceOverlays();
        }

        private void ParentWindow_Closed(object sender, EventArgs e)
        {
            // Set first so dispatcher callbacks already queued find the window closed.
            isClosed = true;
            DelegateHelper.OnReportWindowChanged -= OnReportWindowChanged;
            // Recording is stopped while the session still exists.
            if (toolBarViewModel.IsRecording)
            {
                StopRecord();
            }
            ParentWindowMgr.RemoveWindow(connectId, this);
            if (!closedBySession)
            {
                // The engine reports the end of the session through its disconnect callback,
                // which comes back to the UI thread, so the stop is not made from it.
                int id = connectId;
                Task.Run(() => WXCastServiceMgr.StopStream(id));
            }
        }

        /// <summary>
        /// Arrives from the engine's thread for every mirror window; only this session's report
        /// is taken. A new frame size drops a black-edge crop made for the old one.
        /// </summary>
        private void OnReportWindowChanged(int id, int width, int height)
        {
            // Filtered on the engine's thread; reports for other sessions and non-positive sizes
            // are dropped before anything is queued.
            if (id != connectId || width <= 0 || height <= 0)
            {
                return;
            }
            // The fields are compared and written only on the UI thread; a repeat of the current
            // size causes no refit.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (isClosed || (width == videoWidth && height == videoHeight))
                {
                    return;
                }
                videoWidth = width;
                videoHeight = height;
                // Crop fractions were found for the old frame, so the crop goes back to the whole
                // frame and the toolbar flag is cleared.
                if (toolBarViewModel.NeedRemoveBlackEdged)
                {
                    SetBlackEdge(new Rect(0, 0, 1, 1));
                    toolBarViewModel.NeedRemoveBlackEdged = false;
                }
                FitToVideo();
            }));
        }

        /// <summary>
        /// Width over height of the shown part, swapped on odd quarter turns. Example: 1920x1080
        /// with renderRect (0, 0.125, 1, 0.75) shows 1920x810, aspect about 2.37; after one turn it
        /// is about 0.42.
        /// </summary>
        private double DisplayAspect()
        {
            double width = videoWidth * renderRect.Width;
            double height = videoHeight * renderRect.Height;
            if (width <= 0 || height <= 0)
            {
                // Zero means the size is not known, and every caller then skips its sizing.
                return 0;
            }
            return rotation % 2 == 0 ? width / height : height / width;
        }

        /// <summary>
        /// Sizes the video area to the shown picture: its pixel height within 80% of the working
        /// area, the width from the aspect, and keeps the window's centre on the screen.
        /// </summary>
        private void FitToVideo()
        {
            double aspect = DisplayAspect();
            // Maximised, fullscreen and minimised sizes belong to the system, so only a loaded
            // Normal window is fitted.
            if (aspect <= 0 || !IsLoaded || WindowState != WindowState.Normal)
            {
                return;
            }
            PresentationSource source = PresentationSource.FromVisual(this);
            // Device pixels per unit, e.g. 1.5 at 150% scaling; 1.0 when the window has no
            // presentation source.
            double dpiX = source?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
            double dpiY = source?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;
            var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
            // The working area of the screen holding the window, converted from device pixels to
            // units.
            Rect area = new Rect(screen.WorkingArea.Left / dpiX, screen.WorkingArea.Top / dpiY,
                screen.WorkingArea.Width / dpiX, screen.WorkingArea.Height / dpiY);
            double maxWidth = area.Width * 0.8 - chromeWidth;
            double maxHeight = area.Height * 0.8 - chromeHeight;
            // Pixel height of the shown part after rotation; divided by dpiY the picture appears
            // one device pixel per frame pixel when it fits. Example: a 1080x1920 frame, no turn,
            // scale 1, working area 1040 high, chromeHeight 40: maxHeight 792, so height 792 and
            // width 445.5.
            double shownHeight = rotation % 2 == 0 ? videoHeight * renderRect.Height : videoWidth * renderRect.Width;
            double height = Math.Min(shownHeight / dpiY, maxHeight);
            double width = height * aspect;
            // When the width limit is the tighter one, the width is capped and the height follows
            // from the aspect.
            if (width > maxWidth)
            {
                width = maxWidth;
                height = width / aspect;
            }
            // The centre from before the resize, so the window grows or shrinks around it.
            double centerX = Left + ActualWidth / 2;
            double centerY = Top + ActualHeight / 2;
            adjustingSize = true;
            Width = width + chromeWidth;
            Height = height + chromeHeight;
            adjustingSize = false;
            // The window is pulled inside the working area; Max is applied last, so the left and
            // top edges stay on screen even when the window is larger than the area.
            Left = Math.Max(area.Left, Math.Min(centerX - Width / 2, area.Right - Width));
            Top = Math.Max(area.Top, Math.Min(centerY - Height / 2, area.Bottom - Height));
        }

        /// <summary>
        /// A drag keeps the aspect: the width leads and the height follows.
        /// </summary>
        private void ParentWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double aspect = DisplayAspect();
            // Only user drags of a loaded Normal window are corrected. Example: ActualWidth 516,
            // chromeWidth 16, aspect 0.5625, chromeHeight 39 gives Height 500 / 0.5625 + 39, about
            // 927.9.
            if (!adjustingSize && aspect > 0 && IsLoaded && WindowState == WindowState.Normal)
            {
                // Writing Height raises SizeChanged again; the flag keeps that call from
                // correcting once more.
                adjustingSize = true;
                Height = (ActualWidth - chromeWidth) / aspect + chromeHeight;
                adjustingSize = false;
            }
            // Runs in every state, so a maximised or fullscreen window still moves its overlays.
            PlaceOverlays();
        }

        /// <summary>
        /// Puts the toolbar at the top centre of the video and the drawing layer over it, once
        /// the layout has settled.
        /// </summary>
        private void PlaceOverlays()
        {
            // Queued at Loaded priority so it runs after layout, when the host's screen position
            // is final; each caller queues its own placement.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)(() =>
            {
                PresentationSource source = PresentationSource.FromVisual(this);
                // Without a presentation source or while minimised the host has no useful screen
                // position.
                if (isClosed || source == null || WindowState == WindowState.Minimized)
                {
                    return;
                }
                // PointToScreen gives device pixels, while Left and Top of the other windows are
                // in units, so both corners are converted.
                Matrix fromDevice = source.CompositionTarget.TransformFromDevice;
                Rect content = new Rect(fromDevice.Transform(host.PointToScreen(new Point(0, 0))),
                    fromDevice.Transform(host.PointToScreen(new Point(host.ActualWidth, host.ActualHeight))));
                // Toolbar centred on the host's top edge.
                toolBar.Left = content.Left + (content.Width - toolBar.ActualWidth) / 2;
                toolBar.Top = content.Top;
                if (paintLayer != null)
                {
                    // The drawing layer covers exactly the host, so strokes sit on the video.
                    paintLayer.Left = content.Left;
                    paintLayer.Top = content.Top;
                    paintLayer.Width = content.Width;
                    paintLayer.Height = content.Height;
                }
            }));
        }

        private void UpdateWindowState()
        {
            // IsMaxedOrFulled is true for both states, because fullscreen is a borderless
            // maximised window; IsMaxed is true only for plain maximised.
            toolBarViewModel.IsMaxedOrFulled = WindowState == WindowState.Maximized;
            toolBarViewModel.IsMaxed = toolBarViewModel.IsMaxedOrFulled && !toolBarViewModel.IsFullscreen;
            PlaceOverlays();
        }

        private void EnterFullscreen()
        {
            if (toolBarViewModel.IsFullscreen)
            {
                return;
            }
            // Recorded before the state changes below.
            stateBeforeFullscreen = WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
            toolBarViewModel.IsFullscreen = true;
            // Border and resizing are removed before maximising, so the maximised window covers
            // the whole screen.
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            // A window maximised with its border keeps the taskbar visible, so it is restored
            // before it is maximised again without the border.
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            WindowState = WindowState.Maximized;
            BehaviorData.AddFullScreen();
        }

        private void ExitFullscreen()
        {
            if (!toolBarViewModel.IsFullscreen)
            {
                return;
            }
            // Cleared first so the state update computes IsMaxed from the restored state.
            toolBarViewModel.IsFullscreen = false;
            // The border comes back before the state does, so a restored maximised window again
            // keeps the taskbar visible.
            WindowStyle = WindowStyle.SingleBorderWindow;
            ResizeMode = ResizeMode.CanResize;
            WindowState = stateBeforeFullscreen;
            // Called directly because restoring Maximized leaves WindowState unchanged and raises
            // no StateChanged.
            UpdateWindowState();
            BehaviorData.AddFullScreenExit();
        }

        private void ExitFullOrMax()
        {
            if (toolBarViewModel.IsFullscreen)
            {
                ExitFullscreen();
            }
            else
            {
                // Reached when the window is only maximised.
                WindowState = WindowState.Normal;
            }
        }

        private void EscapeFullscreen()
        {
            if (toolBarViewModel.IsFullscreen)
            {
                ExitFullscreen();
                // Counted apart from the toolbar's exit, which goes through ExitFullscreen alone.
                BehaviorData.AddEscapeExit();
            }
        }

        private void ContentPanel_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                EscapeFullscreen();
            }
        }

        private void Rotate()
        {
            // Quarter turns wrap 0 to 3, so a fourth press gives 0; DisplayAspect swaps the sides
            // for odd values.
            rotation = (rotation + 1) % 4;
            WXCastServiceMgr.WXCastRotate(connectId, rotation);
            BehaviorData.AddRotate(rotation);
            FitToVideo();
        }

        private void StartRecord()
        {
            // A second start while recording is ignored.
            if (toolBarViewModel.IsRecording)
            {
                return;
            }
            try
            {
                // For example, VideoFormatIndex 3 gives "flv"; out-of-range values are clamped by
                // FormatIndex.
                string format = VideoFormats[FormatIndex(AppSettings.VideoFormatIndex, VideoFormats.Length)];
                string path = NewFilePath(AppSettings.SaveVideoDir, format);
                if (AppSettings.VideoSaveModeIndex == VideoAskPath)
                {
                    // The generated name is the default file name and the filter is
                    // "*.<format>|*.<format>"; NewFilePath has already created the directory even
                    // if the dialog is cancelled.
                    var dialog = new Microsoft.Win32.SaveFileDialog { FileName = Path.GetFileName(path), InitialDirectory = AppSettings.SaveVideoDir, Filter = "*." + format + "|*." + format };
                    if (dialog.ShowDialog(this) != true)
                    {
                        return;
                    }
                    path = dialog.FileName;
                }
                // The wrapper adds AppSettings.RecVoiceIndex as the sound source.
                WXCastServiceMgr.WXStartRecord(connectId, path, RecordFps, AppSettings.VideoQualityIndex);
                // Recording state is set only after WXStartRecord returns; if anything before it
                // throws, the error is logged and the toolbar stays not recording.
                recordStart = DateTime.Now;
                toolBarViewModel.RecordTime = "00:00:00";
                toolBarViewModel.IsRecording = true;
                recordTimer.Start();
                BehaviorData.AddCount(BehaviorData.click_videoRecord);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("start record of {0} failed: {1}", connectId, ex.Message);
            }
        }

        private void StopRecord()
        {
            // Has no guard of its own; the Closed handler checks IsRecording before calling it.
            recordTimer.Stop();
            toolBarViewModel.IsRecording = false;
            toolBarViewModel.RecordTime = string.Empty;
            WXCastServiceMgr.WXCastStopRecord(connectId);
        }

        /// <summary>
        /// HD and Live are trial options for an account that is not activated: the pick is not
        /// applied, the selection goes back to SD and the trial-over dialog offers the purchase.
        /// </summary>
        private void ChangeVideoQuality(int quality)
        {
            // Index 0 is allowed for every account; any higher index needs an activated account.
            if (quality > 0 && !Account.IsActived)
            {
                // The reset of the selection and the dialog are queued on the dispatcher rather
                // than run inside the quality change event.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    toolBarViewModel.VideoQualitySelectedIndex = 0;
                    if (new TrialOverDialogWindow { Owner = this }.ShowDialog() == true)
                    {
                        Account.ShowPurchaseWindow(0, "mirrorWindow");
                    }
                }));
                return;
            }
            // Reached only for SD or an activated account.
            WXCastServiceMgr.SetPreviewQuality(quality, deviceType, connectId);
        }

        /// <summary>
        /// The engine finds the black edges as fractions of the frame; the render rectangle is
        /// set to what lies inside them, or back to the whole frame.
        /// </summary>
        private void ChangeBlackEdge()
        {
            if (!toolBarViewModel.NeedRemoveBlackEdged)
            {
                // The defaults describe the whole frame and the engine writes the edges through
                // the ref arguments; an empty or inverted result changes nothing and leaves the
                // flag false.
                float left = 0, top = 0, right = 1, bottom = 1;
                WXCastServiceMgr.CalculBlackEdge(connectId, ref left, ref top, ref right, ref bottom);
                if (right <= left || bottom <= top)
                {
                    return;
                }
                // Edges become position and size, e.g. left 0, top 0.1, right 1, bottom 0.9 gives
                // Rect(0, 0.1, 1, 0.8), so a 1920x1080 frame shows as 1920x864.
                SetBlackEdge(new Rect(left, top, right - left, bottom - top));
                toolBarViewModel.NeedRemoveBlackEdged = true;
                BehaviorData.AddCount(BehaviorData.click_removeBlackBarsButton_EventName);
            }
            else
            {
                SetBlackEdge(new Rect(0, 0, 1, 1));
                toolBarViewModel.NeedRemoveBlackEdged = false;
            }
            // The shown aspect has changed, so the window is refitted; the early return above
            // skips this.
            FitToVideo();
        }

        private void SetBlackEdge(Rect rect)
        {
            // renderRect and the engine's render rectangle are always set together here; the
            // engine takes edges, not width and height.
            renderRect = rect;
            WXCastServiceMgr.SetRenderRect(connectId, (float)rect.Left, (float)rect.Top, (float)rect.Right, (float)rect.Bottom);
        }

        /// <summary>
        /// Opens the drawing layer over the video, or closes it and drops its strokes. While it
        /// is open the toolbar is owned by the layer so that it stays above it.
        /// </summary>
        private void ChangePainting()
        {
            if (!toolBarViewModel.IsPainting)
            {
                if (paintLayer == null)
                {
                    paintLayer = new PaintLayerWindow { Owner = this };
                }
                // The colour and brush mode are applied on every show, since the layer is reused.
                paintLayer.BrushColor = brushColor;
                paintLayer.EditMode = EditMode.Brush;
                paintLayer.Show();
                // The toolbar is owned by the layer so it stays above it; closing the drawing
                // hands it back to the window.
                toolBar.Owner = paintLayer;
                toolBarViewModel.IsPainting = true;
                // A newly shown layer has no position yet, so it is placed over the host.
                PlaceOverlays();
                BehaviorData.AddDrawing();
            }
            else
            {
                // Strokes are dropped before hiding, so the next drawing starts empty; the colour
                // chooser is closed too.
                paintLayer.Clear();
                paintLayer.EditMode = EditMode.None;
                toolBar.Owner = this;
                paintLayer.Hide();
                toolBarViewModel.IsPainting = false;
                toolBarViewModel.IsColorChoosing = false;
                BehaviorData.AddDrawingExit();
            }
        }

        private void ApplyPaintColor(int index)
        {
            // An index outside the palette is ignored and nothing changes.
            if (index < 0 || index >= toolBarViewModel.PaintColorsList.Count)
            {
                return;
            }
            var model = toolBarViewModel.PaintColorsList[index];
            toolBarViewModel.OutRingColor = model.OuterRing;
            toolBarViewModel.InnerRingColor = model.InnerRing;
            toolBarViewModel.InnerElipseColor = model.InnerEllipse;
            // Stored even without a layer, so the next ChangePainting uses it.
            brushColor = model.InnerEllipse.Color;
            if (paintLayer != null)
            {
                paintLayer.BrushColor = brushColor;
            }
        }

        /// <summary>
        /// Turns a 1-based setting into a clamped 0-based index: 0 or 1 gives 0, 2 gives 1, and 9
        /// with count 2 gives 1; count must be at least 1.
        /// </summary>
        private static int FormatIndex(int settingIndex, int count)
        {
            return Math.Min(Math.Max(settingIndex - 1, 0), count - 1);
        }

        private string NewFilePath(string dir, string extension)
        {
            // Creates the directory if needed, so callers can write at once.
            Directory.CreateDirectory(dir);
            // Characters not allowed in file names are removed from the title by splitting on them
            // and joining the parts.
            string name = string.Concat(Title.Split(Path.GetInvalidFileNameChars()));
            // Title, then local time to the second, then the extension.
            return Path.Combine(dir, string.Format("{0}_{1:yyyyMMddHHmmss}.{2}", name, DateTime.Now, extension));
        }

        /// <summary>
        /// The engine paints this panel, so WinForms paints no background over it.
        /// </summary>
        private class ContentPanel : System.Windows.Forms.Panel
        {
            public ContentPanel()
            {
                SetStyle(System.Windows.Forms.ControlStyles.UserPaint | System.Windows.Forms.ControlStyles.Opaque
                    | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
                BackColor = System.Drawing.Color.Black;
            }
        }
    }
}
