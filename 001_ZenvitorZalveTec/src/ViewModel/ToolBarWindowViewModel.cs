/*
 * Holds the bindable state and commands of a recording toolbar window: brush colors, flags for
 * recording, painting, fullscreen and topmost, and two option lists for video quality and paint
 * colors. Each command runs a private method that does no work itself but raises a matching public
 * EventHandler field, so whatever owns this view model must assign those fields before any button
 * has an effect. The two selection-index setters raise their own change handlers and pass the new
 * index as the sender. The constructor builds the commands, loads the toolbar images, subscribes
 * to the static Account activation and login notifications and then fills both lists.
 * ActiveChanged later restyles the second and third video entries whenever activation or login
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;
using Zenvitor.ZalveTec.NewModels;
using Zenvitor.ZalveTec.Localization;
namespace Zenvitor.ZalveTec.ViewModel
{
    /// <summary>
    /// Properties notify through the base class Set helper, called with an explicit property name.
    /// Apart from VideoQualityList and the two panel flags, the class never reads its bindable
    /// properties back, so their effect depends on whatever binds to them.
    /// </summary>
    public class ToolBarWindowViewModel:ViewModelBase
    {

        #region 属性
        //截图画笔的颜色 外环 内圈 实心
        private SolidColorBrush outRingColor;
        /// <summary>
        /// The three ring brushes are only stored and exposed here. Nothing in this class assigns
        /// them, so they stay null until an outside caller sets them.
        /// </summary>
        public SolidColorBrush OutRingColor
        {
            get { return outRingColor; }
            set { Set(ref outRingColor, value, nameof(OutRingColor)); }
        }

        private SolidColorBrush innerRingColor;
        public SolidColorBrush InnerRingColor
        {
            get { return innerRingColor; }
            set { Set(ref innerRingColor, value, nameof(InnerRingColor)); }
        }

        private SolidColorBrush innerElipseColor;
        public SolidColorBrush InnerElipseColor
        {
            get { return innerElipseColor; }
            set { Set(ref innerElipseColor, value, nameof(InnerElipseColor)); }
        }
        //视频/音频的选项
        private int videoQualitySelectedIndex;
        /// <summary>
        /// The comparison is taken before Set, so VideoQualityChangedEventHandler fires only when
        /// the index really changes, and it fires after Set has stored the new value. The handler
        /// gets the new index, boxed, as its sender rather than this view model. Assigning 2 while
        /// the index is 0 invokes it with sender 2; assigning 2 again invokes nothing. The value is
        /// not checked against the length of VideoQualityList.
        /// </summary>
        public int VideoQualitySelectedIndex
        {
            get { return videoQualitySelectedIndex; }
            set
            {
                bool changed = false;
                if (videoQualitySelectedIndex != value)
                {
                    changed = true;
                }
                Set(ref videoQualitySelectedIndex, value, nameof(VideoQualitySelectedIndex));
                if(changed)
                    VideoQualityChangedEventHandler?.Invoke(videoQualitySelectedIndex, EventArgs.Empty);
            }
        }

        //颜色的选项
        private int colorSelectedIndex;
        /// <summary>
        /// Works the same way as VideoQualitySelectedIndex. The old value is compared before Set,
        /// and PaintColorChangedEventHandler runs only on a real change, with the new index as its
        /// sender instead of this.
        /// </summary>
        public int ColorSelectedIndex
        {
            get { return colorSelectedIndex; }
            set
            {
                bool changed = false;
                if (colorSelectedIndex != value)
                {
                    changed = true;
                }
                Set(ref colorSelectedIndex, value, nameof(ColorSelectedIndex));
                if(changed)
                    PaintColorChangedEventHandler?.Invoke(colorSelectedIndex, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Filled once by InitPaintColorsList. Replacing the whole list through the setter goes
        /// through Set, but the class never adds to or removes from it afterwards.
        /// </summary>
        private List<PaintColorModel> paintColorsList;
        public List<PaintColorModel> PaintColorsList
        {
            get { return paintColorsList; }
            set { Set(ref paintColorsList, value, nameof(PaintColorsList)); }
        }

        //画质的列表
        private List<VideoQualityModel> videoQualityList;
        /// <summary>
        /// Built by InitVideoQualityList with three entries in a fixed order. ActiveChanged relies
        /// on positions 1 and 2 being the entries that carry the trial icon and note.
        /// </summary>
        public List<VideoQualityModel> VideoQualityList
        {
            get { return videoQualityList; }
            set { Set(ref videoQualityList, value, nameof(VideoQualityList)); }
        }
        //试用的按钮
        private ImageSource trialBtnIcon;
        public ImageSource TrialBtnIcon
        {
            get { return trialBtnIcon; }
            set { Set(ref trialBtnIcon, value, nameof(TrialBtnIcon)); }
        }
        //能否支持预览
        private bool isSupportPreview;
        public bool IsSupportPreview
        {
            get { return isSupportPreview; }
            set { Set(ref isSupportPreview, value, nameof(IsSupportPreview)); }
        }

        private Brush trialBtnBg = Brushes.Transparent;
        public Brush TrialBtnBg
        {
            get { return trialBtnBg; }
            set { Set(ref trialBtnBg, value, nameof(TrialBtnBg)); }
        }

        private Brush trialBtnHoverBg = Brushes.Transparent;
        public Brush TrialBtnHoverBg
        {
            get { return trialBtnHoverBg; }
            set { Set(ref trialBtnHoverBg, value, nameof(TrialBtnHoverBg)); }
        }

        private string trialButtonToolTip = string.Empty;
        public string TrialButtonToolTip
        {
            get { return trialButtonToolTip; }
            set { Set(ref trialButtonToolTip, value, nameof(TrialButtonToolTip)); }
        }

        private string trialButtonContentStr = string.Empty;
        public string TrialButtonContentStr
        {
            get { return trialButtonContentStr; }
            set { Set(ref trialButtonContentStr, value, nameof(TrialButtonContentStr)); }
        }
        
        //是否激活
        private bool isActivited;
        /// <summary>
        /// Mirrors Account.IsActived. It is set in the constructor and refreshed in
        /// Account_PassportActivatedStatusChanged, but it is not touched when only the login status
        /// changes.
        /// </summary>
        public bool IsActivited
        {
            get { return isActivited; }
            set { Set(ref isActivited, value, nameof(IsActivited)); }
        }
        //画质的面板是否是打开状态
        private bool isVideoQualityChoosing;
        /// <summary>
        /// Tracks whether the quality panel is open. ModuleChooseCommand can only clear this flag,
        /// so opening the panel depends on something else assigning it.
        /// </summary>
        public bool IsVideoQualityChoosing
        {
            get { return isVideoQualityChoosing; }
            set { Set(ref isVideoQualityChoosing, value, nameof(IsVideoQualityChoosing)); }
        }
        //颜色的选择面板是否是打开状态
        private bool isColorChoosing;
        /// <summary>
        /// Tracks whether the color panel is open. ColorChooseCommand can only clear this flag;
        /// nothing in this class sets it to true.
        /// </summary>
        public bool IsColorChoosing
        {
            get { return isColorChoosing; }
            set { Set(ref isColorChoosing, value, nameof(IsColorChoosing)); }
        }

        //是否正在录制
        private bool isRecording;
        public bool IsRecording
        {
            get { return isRecording; }
            set { Set(ref isRecording, value, nameof(IsRecording)); }
        }

        /// <summary>
        /// Starts as true, while the other boolean flags start as false. Nothing in this class
        /// changes it afterwards.
        /// </summary>
        private bool canRecord = true;
        public bool CanRecord
        {
            get { return canRecord; }
            set { Set(ref canRecord, value, nameof(CanRecord)); }
        }

        //录制时间
        private string recordTime;
        public string RecordTime
        {
            get { return recordTime; }
            set { Set(ref recordTime, value, nameof(RecordTime)); }
        }
        //是否正在涂鸦
        private bool isPainting;
        public bool IsPainting
        {
            get { return isPainting; }
            set { Set(ref isPainting, value, nameof(IsPainting)); }
        }
        //是否需要去除黑边
        private bool needRemoveBlackEdged;
        public bool NeedRemoveBlackEdged
        {
            get { return needRemoveBlackEdged; }
            set { Set(ref needRemoveBlackEdged, value, nameof(NeedRemoveBlackEdged)); }
        }
        private ImageSource toolBarImageLeft;
        public ImageSource ToolBarImageLeft
        {
            get { return toolBarImageLeft; }
            set { Set(ref toolBarImageLeft, value, nameof(ToolBarImageLeft)); }
        }

        private ImageSource toolBarImageRight;
        public ImageSource ToolBarImageRight
        {
            get { return toolBarImageRight; }
            set { Set(ref toolBarImageRight, value, nameof(ToolBarImageRight)); }
        }
      
        /// <summary>
        /// Stored separately from IsMaxed and IsFullscreen. No setter here derives one from the
        /// others, so each holds only what callers assign.
        /// </summary>
        private bool isMaxedOrFulled;
        public bool IsMaxedOrFulled
        {
            get { return isMaxedOrFulled; }
            set { Set(ref isMaxedOrFulled, value, nameof(IsMaxedOrFulled)); }
        }

        private bool isMaxed;
        /// <summary>
        /// 响应最大化
        /// </summary>
        public bool IsMaxed
        {
            get { return isMaxed; }
            set
            {
                Set(ref isMaxed, value, nameof(IsMaxed));
            }
        }

        private bool isFullscreen;
        /// <summary>
        /// 响应全屏
        /// </summary>
        public bool IsFullscreen
        {
            get { return isFullscreen; }
            set
            {
                Set(ref isFullscreen, value, nameof(IsFullscreen));
            }
        }

        private bool isTopmosted;
        public bool IsTopmosted
        {
            get { return isTopmosted; }
            set { Set(ref isTopmosted, value, nameof(IsTopmosted)); }
        }


        /// <summary>
        /// 窗口置顶
        /// </summary>
        public RelayCommand TopMostChangedCommand { get; set; }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public RelayCommand CloseWindowCommand { get; set; }
        /// <summary>
        /// 最大化窗口
        /// </summary>
        public RelayCommand MaxSizeWindowCommand { get; set; }
        /// <summary>
        /// 全屏
        /// </summary>
        public RelayCommand FullscreenWindowCommand { get; set; }
        /// <summary>
        /// 缩小化窗口
        /// </summary>
        public RelayCommand MinSizeWindowCommand { get; set; }
        /// <summary>
        /// 旋转窗口
        /// </summary>
        public RelayCommand RotateWindowCommand { get; set; }
        /// <summary>
        /// 开始录屏
        /// </summary>
        public RelayCommand StartRecCommand { get; set; }
        /// <summary>
        /// 结束录屏
        /// </summary>
        public RelayCommand StopRecCommand { get; set; }
        /// <summary>
        /// 打开截图工具
        /// </summary>
        public RelayCommand PaintWindowCommand { get; set; }
        /// <summary>
        /// 启动截屏
        /// </summary>
        public RelayCommand ShotCutCommand { get; set; }
        /// <summary>
        /// 切换黑边的状态
        /// </summary>
        public RelayCommand EdgedWindowCommand { get; set; }
        /// <summary>
        /// 点击试用的按钮
        /// </summary>
        public RelayCommand TrialWindowCommand { get; set; }
        /// <summary>
        /// 退出全屏或者退出最大化
        /// </summary>
        public RelayCommand ExitFullOrMaxCommand { get; set; }
        /// <summary>
        /// 关闭声音画质的列表
        /// </summary>
        public RelayCommand ModuleChooseCommand { get; set; }
        /// <summary>
        /// 关闭涂鸦颜色的列表
        /// </summary>
        public RelayCommand ColorChooseCommand { get; set; }
        /// <summary>
        /// 清除涂鸦的命令
        /// </summary>
        public RelayCommand PaintColorClearCommand { get; set; }
        /// <summary>
        /// 回退涂鸦的命令
        /// </summary>
        public RelayCommand PaintColorBackCommand { get; set; }

        /// <summary>
        /// 选择涂鸦工具的颜色的命令
        /// </summary>
        public RelayCommand<MouseButtonEventArgs> PaintColorChooseCommand { get; set; }
        #endregion

        #region 事件
        /// <summary>
        /// These are public delegate fields rather than events. Outside code can invoke them
        /// directly, or replace every subscriber with a plain assignment. Each stays null until
        /// something is assigned, and while it is null the matching command does nothing because of
        /// the null-conditional invoke.
        /// </summary>
        public EventHandler TopMostChangeEventHandler;//窗口置顶
        public EventHandler CloseWindowEventHandler;//关闭窗口
        public EventHandler MaxSizeWindowEventHandler;//最大化
        public EventHandler FullscreenWindowEventHandler;//全屏
        public EventHandler MinSizeWindowEventHandler;//最小化窗口
        public EventHandler RotateWindowEventHandler;//旋转窗口
        public EventHandler StartRecEventHandler;//开始录制的事件
        public EventHandler StopRecEventHandler;//停止录制的事件
        public EventHandler PaintWindowEventHandler;//打开截图工具
        public EventHandler ShotCutEventHandler;//截图
        public EventHandler EdgedWindowEventHandler;//去除黑边改变大小
        public EventHandler TrialWindowEventHandler;//激活
        public EventHandler PaintColorEventHandler;//选择颜色
        public EventHandler PaintClearEventHandler;//清除涂鸦
        public EventHandler PaintBackEventHandler;//回退
        public EventHandler ExitFullOrMaxEventHandler;//退出全屏或者退出最大化

        /// <summary>
        /// Unlike the handlers above, these two are raised from the selection-index property
        /// setters rather than from commands. They receive the new selected index as the sender.
        /// </summary>
        public EventHandler VideoQualityChangedEventHandler;//画质改变的事件
        public EventHandler PaintColorChangedEventHandler;//画笔颜色改变的事件
        #endregion

        /// <summary>
        /// Every command is bound to a private method whose only job is to raise one handler field.
        /// PaintColorChooseCommand is the only one that takes a parameter.
        /// </summary>
        public ToolBarWindowViewModel()
        {
            TopMostChangedCommand = new RelayCommand(TopMostChangedCommandImp);
            CloseWindowCommand = new RelayCommand(CloseWindowCommandImp);
            MaxSizeWindowCommand = new RelayCommand(MaxSizeWindowCommandImp);
            MinSizeWindowCommand = new RelayCommand(MinSizeWindowCommandImp);
            RotateWindowCommand = new RelayCommand(RotateWindowCommandImp);
            StartRecCommand = new RelayCommand(StartRecCommandImp);
            StopRecCommand = new RelayCommand(StopRecCommandImp);
            PaintWindowCommand = new RelayCommand(PaintWindowCommandImp);
            ShotCutCommand = new RelayCommand(ShotCutCommandImp);
            EdgedWindowCommand = new RelayCommand(EdgedWindowCommandImp);
            TrialWindowCommand = new RelayCommand(TrialWindowCommandImp);
            FullscreenWindowCommand = new RelayCommand(FullscreenWindowCommandImp);
            ExitFullOrMaxCommand = new RelayCommand(ExitFullOrMaxCommandImp);
            ModuleChooseCommand = new RelayCommand(ModuleChooseCommandImp);
            ColorChooseCommand = new RelayCommand(ColorChooseCommandImp);
            PaintColorChooseCommand = new RelayCommand<MouseButtonEventArgs>(PaintColorChooseCommandImp);
            PaintColorBackCommand = new RelayCommand(PaintColorBackCommandImp);
            PaintColorClearCommand = new RelayCommand(PaintColorClearCommandImp);

            IsMaxedOrFulled = false;
            IsMaxed = false;
            IsFullscreen = false;
            //加载图片资源
            ToolBarImageLeft = ImageResFileHelper.GetMulianSvgImage("toolShow");
            ToolBarImageRight = ImageResFileHelper.GetMulianSvgImage("toolHide");

            // Both Account handlers end in ActiveChanged, which reads VideoQualityList and indexes
            // its entries. That list is created by InitVideoQualityList at the end of this
            // constructor.
            Account.PassportActivatedStatusChanged += Account_PassportActivatedStatusChanged;
            Account.PassportLoginedStatusChanged += Account_PassportLoginedStatusChanged;
            // Reads the current activation state once here. Later changes arrive through the
            // handler subscribed above.
            IsActivited = Account.IsActived;

            // InitVideoQualityList reads Account.IsActived itself to set the trial notes, without
            // calling ActiveChanged. The HD and Live icons therefore always start with the
            // trialVipIcon key, and they switch to trialVVipIcon only when ActiveChanged next runs
            // with an activated account.
            InitVideoQualityList();
            InitPaintColorsList();
        }

        private void PaintColorClearCommandImp()
        {
            PaintClearEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void PaintColorBackCommandImp()
        {
            PaintBackEventHandler?.Invoke(this, EventArgs.Empty);
        }
      
        /// <summary>
        /// The MouseButtonEventArgs parameter is not read or forwarded. PaintColorEventHandler
        /// receives this view model and EventArgs.Empty.
        /// </summary>
        private void PaintColorChooseCommandImp(MouseButtonEventArgs e)
        {
            PaintColorEventHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A login change refreshes the quality list icons and notes. Unlike the activation
        /// handler, it leaves IsActivited untouched.
        /// </summary>
        private void Account_PassportLoginedStatusChanged()
        {
          
            ActiveChanged();
        }


        /// <summary>
        /// Restyles the entries at positions 1 and 2 for the current Account.IsActived value. When
        /// the account is not activated, both get the trialVipIcon image and the localized
        /// optionTry note. When it is activated, both get the trialVVipIcon image and an empty
        /// note. The first entry is never touched, and with fewer than three entries nothing
        /// changes.
        /// </summary>
        private void ActiveChanged()
        {
            if (!Account.IsActived)
            {
                if (this.VideoQualityList.Count >= 3)
                {
                    this.VideoQualityList[1].VipIcon = ImageResFileHelper.GetMulianSvgImage("trialVipIcon");
                    this.VideoQualityList[2].VipIcon = ImageResFileHelper.GetMulianSvgImage("trialVipIcon");
                    // The conditional repeats the branch test, so in this branch it yields
                    // LangEx.Get("optionTry").
                    this.VideoQualityList[1].Describe = (!Account.IsActived ? LangEx.Get("optionTry") : string.Empty);
                    this.VideoQualityList[2].Describe = (!Account.IsActived ? LangEx.Get("optionTry") : string.Empty);
                }
            }
            else
            {
                if (this.VideoQualityList.Count >= 3)
                {
                    // The activated branch uses a different image key, trialVVipIcon, for both
                    // upgraded entries.
                    this.VideoQualityList[1].VipIcon = ImageResFileHelper.GetMulianSvgImage("trialVVipIcon");
                    this.VideoQualityList[2].VipIcon = ImageResFileHelper.GetMulianSvgImage("trialVVipIcon");
                    // The branch test has already found the account activated, so the same
                    // conditional yields string.Empty and clears the note.
                    this.VideoQualityList[1].Describe = (!Account.IsActived ? LangEx.Get("optionTry") : string.Empty);
                    this.VideoQualityList[2].Describe = (!Account.IsActived ? LangEx.Get("optionTry") : string.Empty);
                }
            }
        }

      
        /// <summary>
        /// 初始化视频质量
        /// </summary>
        private void InitVideoQualityList()
        {
            // Assigns a new list object through the setter and then fills it. The three Add calls
            // change that list in place; List<T> raises no change notification of its own for
            // them.
            VideoQualityList = new List<VideoQualityModel>();
            // The first entry has no icon and an empty note. ActiveChanged never alters it, so it
            // is the option that needs no activation.
            VideoQualityList.Add(new VideoQualityModel()
            {
                VipIcon = null,
                VideoQuality = LangEx.Get("SD"),
                Describe = string.Empty,
            });
            // Starts with the trialVipIcon image whatever the activation state. Only its note
            // depends on Account.IsActived at this moment: it is empty when the account is
            // activated and the optionTry text otherwise.
            VideoQualityList.Add(new VideoQualityModel()
            {
                VipIcon = ImageResFileHelper.GetMulianSvgImage( "trialVipIcon"),
                VideoQuality =LangEx.Get("HD"),
                Describe = (!Account.IsActived ? LangEx.Get("optionTry") : string.Empty),
            });
            // Built the same way as the HD entry, so ActiveChanged treats positions 1 and 2 alike.
            VideoQualityList.Add(new VideoQualityModel()
            {
                VipIcon = ImageResFileHelper.GetMulianSvgImage( "trialVipIcon"),
                VideoQuality = LangEx.Get("Live"),
                Describe = (!Account.IsActived ? LangEx.Get("optionTry") : string.Empty),
            });
        }

        /// <summary>
        /// 画笔颜色选择
        /// </summary>
        private void InitPaintColorsList()
        {
            // Six entries in a fixed order, each with the same gray outer ring. In five of them
            // the inner ring and the fill share one color. The fifth pairs a gray inner ring,
            // matching the outer one, with a white fill.
            PaintColorsList = new List<PaintColorModel>()
            {    
                 new PaintColorModel(){ OuterRing = new SolidColorBrush(Color.FromRgb(194,194,194)),
                    InnerRing = new SolidColorBrush(Color.FromRgb(75, 217, 99)),
                    InnerEllipse = new SolidColorBrush(Color.FromRgb(75, 217, 99))},

                 new PaintColorModel(){OuterRing=new SolidColorBrush(Color.FromRgb(194, 194, 194)),
                    InnerRing = new SolidColorBrush(Color.FromRgb(245, 206, 69)),
                    InnerEllipse =new SolidColorBrush(Color.FromRgb(245, 206, 69))
                },

                 new PaintColorModel(){OuterRing =new SolidColorBrush(Color.FromRgb(194 ,194 ,194)),
                    InnerRing = new SolidColorBrush(Color.FromRgb(57, 123 ,247)),
                    InnerEllipse = new SolidColorBrush(Color.FromRgb(57, 123, 247))},

                new PaintColorModel(){OuterRing=new SolidColorBrush(Color.FromRgb(194,194,194)),
                    InnerRing =new SolidColorBrush(Color.FromRgb(0,0,0)),
                    InnerEllipse= new SolidColorBrush(Color.FromRgb(0,0,0))},

                new PaintColorModel() { OuterRing= new SolidColorBrush(Color.FromRgb(194,194,194)),
                    InnerRing=new SolidColorBrush(Color.FromRgb(194,194,194)),
                    InnerEllipse= new SolidColorBrush(Color.FromRgb(255,255,255))},

                new PaintColorModel(){OuterRing=new SolidColorBrush(Color.FromRgb(194,194,194)),
                    InnerRing = new SolidColorBrush(Color.FromRgb(229,67,58)),
                    InnerEllipse= new SolidColorBrush(Color.FromRgb(229,67,58)),}
            };
        }
        /// <summary>
        /// 颜色选择区域的命令
        /// </summary>
        private void ColorChooseCommandImp()
        {
            // Only closes the color panel. When the panel is already closed the command does
            // nothing, so repeated clicks never reopen it.
            if (IsColorChoosing)
                this.IsColorChoosing = false;
        }
        /// <summary>
        /// 选项选择区域的命令
        /// </summary>
        private void ModuleChooseCommandImp()
        {
            // Like ColorChooseCommandImp, this only closes the quality panel and does nothing when
            // the panel is already closed.
            if (IsVideoQualityChoosing)
                this.IsVideoQualityChoosing = false;

        }

        /// <summary>
        /// 激活状态改变的事件函数
        /// </summary>
        private void Account_PassportActivatedStatusChanged()
        {
            // Copies the new state into IsActivited, then restyles the list. ActiveChanged reads
            // Account.IsActived again rather than using this copy.
            IsActivited = Account.IsActived;
            ActiveChanged();
        }

        /// <summary>
        /// Raises a handler separate from MaxSizeWindowEventHandler and
        /// FullscreenWindowEventHandler. The view model itself changes none of IsMaxed,
        /// IsFullscreen or IsMaxedOrFulled here.
        /// </summary>
        private void ExitFullOrMaxCommandImp()
        {
            ExitFullOrMaxEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void FullscreenWindowCommandImp()
        {
            FullscreenWindowEventHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the trial handler only. IsActivited changes later, through the Account activation
        /// notification rather than through this command.
        /// </summary>
        private void TrialWindowCommandImp()
        {
            TrialWindowEventHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does not toggle NeedRemoveBlackEdged. That flag keeps whatever value an outside caller
        /// assigns.
        /// </summary>
        private void EdgedWindowCommandImp()
        {
            EdgedWindowEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void ShotCutCommandImp()
        {
            ShotCutEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void PaintWindowCommandImp()
        {
            PaintWindowEventHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Neither recording command changes IsRecording, RecordTime or CanRecord. Those keep
        /// whatever values are assigned from outside.
        /// </summary>
        private void StopRecCommandImp()
        {
            StopRecEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void StartRecCommandImp()
        {
            StartRecEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void RotateWindowCommandImp()
        {
            RotateWindowEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void MinSizeWindowCommandImp()
        {
            MinSizeWindowEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void MaxSizeWindowCommandImp()
        {
            MaxSizeWindowEventHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the handler without toggling IsTopmosted. That flag changes only when something
        /// assigns it.
        /// </summary>
        private void TopMostChangedCommandImp()
        {
            TopMostChangeEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void CloseWindowCommandImp()
        {
            CloseWindowEventHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
