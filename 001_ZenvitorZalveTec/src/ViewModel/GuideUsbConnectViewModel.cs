/*
 * Drives a two-step guide for turning on USB debugging by switching the title, description and
 * images between step one and step two. The left and right commands assign CurrentImageIndex,
 * whose setter calls StepOne for 1 and StepTwo for any other value. The commands then update which
 * buttons are shown; the start button appears only on step two while canShowBtn is true.
 * RetryCommand sets WindowResult to true so the view can close the guide. On a language change the
 * texts are fetched again and the current step is redrawn, so its images match the language.
 */
using System.Windows.Media;
using Zenvitor.ZalveTec.Localization;
using GalaSoft.MvvmLight.Command;

namespace Zenvitor.ZalveTec.ViewModel
{
    public class GuideUsbConnectViewModel : ViewModelBase
    {
        private string title;
        //标题
        public string Title
        {
            get { return title; }
            set { Set<string>(ref title, value, "Title"); }
        }

        private string stepTitle;
        ///   <summary>
        ///   描述开启开发者模式
        ///   </summary>
        public string StepTitle
        {
            get { return stepTitle; }
            set { Set<string>(ref stepTitle, value, "StepTitle"); }
        }

        private string describeStep;
        ///   <summary>
        ///   描述开启开发者模式
        ///   </summary>
        public string DescribeStep
        {
            get { return describeStep; }
            set { Set<string>(ref describeStep, value, "DescribeStep"); }
        }

        private ImageSource stepImage;
        /// <summary>
        /// 步骤图片
        /// </summary>
        public ImageSource StepImage
        {
            get { return stepImage; }
            set { Set<ImageSource>(ref stepImage, value, "StepImage"); }
        }

        private ImageSource stepBackImage;
        /// <summary>
        /// 步骤示意图片
        /// </summary>
        public ImageSource StepBackImage
        {
            get { return stepBackImage; }
            set { Set<ImageSource>(ref stepBackImage, value, "StepBackImage"); }
        }

        /// <summary>
        /// 1 means step one, and any other value shows step two. The field starts at 1 and the
        /// setter does not run for that starting value, so the constructor calls StepOne directly.
        /// </summary>
        private int currentImageIndex = 1;
        /// <summary>
        /// 当前图片内容:默认第1个
        /// </summary>
        public int CurrentImageIndex
        {
            get { return currentImageIndex; }
            set
            {
                // The step is redrawn on every assignment, even when the value has not changed,
                // because StepOne or StepTwo runs after Set in either case.
                Set<int>(ref currentImageIndex, value, "CurrentImageIndex");

                if (currentImageIndex == 1)
                {
                    StepOne();
                }
                else
                {
                    StepTwo();
                }
            }
        }

        private bool btnVisible;
        /// <summary>
        /// 开始控制按钮显示
        /// </summary>
        public bool BtnVisible
        {
            get { return btnVisible; }
            set { Set<bool>(ref btnVisible, value, "BtnVisible"); }
        }

        private bool leftBtnVisible;
        /// <summary>
        /// 左边按钮显示
        /// </summary>
        public bool LeftBtnVisible
        {
            get { return leftBtnVisible; }
            set { Set<bool>(ref leftBtnVisible, value, "LeftBtnVisible"); }
        }

        private string btnStr;
        //开始控制按钮
        public string BtnStr
        {
            get { return btnStr; }
            set { Set<string>(ref btnStr, value, "BtnStr"); }
        }

        /// <summary>
        /// Gates the start button: BtnVisible is true only when both this and LeftBtnVisible are
        /// true.
        /// </summary>
        private bool canShowBtn = true;

        /// <summary>
        /// Stays null until RetryCommandImp sets it to true.
        /// </summary>
        private bool? windowResult;
        /// <summary>
        /// 引导窗口结果：true 表示关闭引导并开始控制。
        /// </summary>
        public bool? WindowResult
        {
            get { return windowResult; }
            set { Set(ref windowResult, value); }
        }

        public RelayCommand RetryCommand
        {
            get;
            set;
        }

        //按钮绑定命令 left 显示第一步内容 right 第二步内容
        public RelayCommand LeftButtonCommand
        {
            get;
            set;
        }
        public RelayCommand RightButtonCommand
        {
            get;
            set;
        }

        public GuideUsbConnectViewModel()
        {
            Title = LangEx.Get("enableUSBDebugging");

            //默认显示第一步
            StepOne();

            // Step one shows neither the left button nor the start button.
            LeftBtnVisible = false;
            //开始控制按钮
            BtnVisible = false;
            BtnStr = LangEx.Get("startControlButton");

            RetryCommand = new RelayCommand(RetryCommandImp);
            LeftButtonCommand = new RelayCommand(LeftButtonCommandImp);
            RightButtonCommand = new RelayCommand(RightButtonCommandImp);
        }

        private void RightButtonCommandImp()
        {
            CurrentImageIndex = 2;
            LeftBtnVisible = true;

            // For example, pressing right gives index 2 and shows the left button; with canShowBtn
            // true, BtnVisible becomes true.
            BtnVisible = LeftBtnVisible && canShowBtn;
        }

        private void LeftButtonCommandImp()
        {
            CurrentImageIndex = 1;
            LeftBtnVisible = false;

            // Back on step one, LeftBtnVisible is false, which forces BtnVisible to false.
            BtnVisible = LeftBtnVisible && canShowBtn;
        }

        //步骤1
        private void StepOne()
        {
            // Sets the step one texts; the middle frame uses the -en image unless AppSettings
            // reports simplified Chinese.
            StepTitle = LangEx.Get("openDeveloperOptions");
            DescribeStep = LangEx.Get("activateDeveloperMode");
            //右侧示意图中显示 1
            StepBackImage = ImageResFileHelper.GetMulianSvgImage("stepOne");
            //中间的步骤图 区分语言
            StepImage = AppSettings.IsChineseSimplified ? ImageResFileHelper.GetPngImage("stepOneFrame", true) : ImageResFileHelper.GetPngImage("stepOneFrame-en", true);
        }

        //步骤2
        private void StepTwo()
        {
            StepTitle = LangEx.Get("openUSBDebugging");
            DescribeStep = LangEx.Get("enterDeveloperOptions");
            //右侧示意图中显示 2
            StepBackImage = ImageResFileHelper.GetMulianSvgImage("stepTwo");
            // Follows the same language rule as StepOne: the -en frame is used unless the setting
            // is simplified Chinese.
            StepImage = AppSettings.IsChineseSimplified ? ImageResFileHelper.GetPngImage("stepTwoFrame", true) : ImageResFileHelper.GetPngImage("stepTwoFrame-en", true);
        }

        private void RetryCommandImp()
        {
            // Closes the guide with true; the page then starts control as its start button does.
            WindowResult = true;
        }

        protected override void ChangeLang()
        {
            base.ChangeLang();

            // Reads CurrentImageIndex without assigning it, so the step and the buttons stay as
            // they are while texts and images reload.
            Title = LangEx.Get("enableUSBDebugging");

            BtnStr = LangEx.Get("startControlButton");
            //中间的步骤图 区分语言
            if (CurrentImageIndex == 1)
            {
                StepOne();
            }
            else
            {
                StepTwo();
            }
        }
    }
}
