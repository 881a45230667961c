/*
 * Runs the download-and-install dialog for one plug-in described by a PlugInfo. The constructor
 * localizes the texts, picks an image and extra hint by plug id, then calls AccessCommandImp. That
 * method clears old executables from the plug-in folder and starts an asynchronous HTTP download
 * through EasyHttp. Progress callbacks update the percentage label. The completion callback either
 * reports failure or runs the downloaded installer silently, waits for it, and records the install
 * state on the shared PlugInfo. WindowResult carries the outcome: true after an install attempt,
 * false on download error or cancel.
 */
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.Localization;
using Zenvitor.ZalveTec.Models;
using Zenvitor.CommUtilities;
using ZalveTec;
using GalaSoft.MvvmLight.Command;
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Zenvitor.ZalveTec.ViewModel
{
    internal class PlugDownloadViewModel : ViewModelBase
    {
        #region Property

        /// <summary>
        /// Shared with the caller: the download and install steps write Plug_Downloading,
        /// CurrentPercent, Plug_name, Plug_Installed and Plug_NeedUpdate back into this object.
        /// </summary>
        private PlugInfo plugInfo;
        /// <summary>
        /// 窗口属性
        /// </summary>
        private bool? windowResult;
        /// <summary>
        /// 窗口对象属性
        /// </summary>
        private System.Windows.Media.ImageSource windowLogo;
        /// <summary>
        /// 窗口标题属性
        /// </summary>
        private string windowTitle;
        /// <summary>
        /// 是否开始下载
        /// </summary>
        private bool isDownLoad;
        /// <summary>
        /// 描述图片属性
        /// </summary>
        private System.Windows.Media.ImageSource describeImage;
        /// <summary>
        /// 描述字符串说明属性
        /// </summary>
        private string describeStr;
        /// <summary>
        /// 附加功能提示
        /// </summary>
        private string describeAdditional;
        /// <summary>
        /// 下载进度字符串属性
        /// </summary>
        private string downLoadProgress;
        /// <summary>
        /// 取消连接字符串属性
        /// </summary>
        private string refuseStr;
        /// <summary>
        /// 下载开关提示
        /// </summary>
        private string accessStr;
        /// <summary>
        /// 图片宽度
        /// </summary>
        private double imageWidth;
        /// <summary>
        /// 图片高度
        /// </summary>
        private double imageHeight;
        /// <summary>
        /// 图片外边距
        /// </summary>
        private Thickness imageMargin;

        public bool? WindowResult
        {
            get { return windowResult; }
            set { Set(ref windowResult, value); }
        }

        public System.Windows.Media.ImageSource WindowLogo
        {
            get { return windowLogo; }
            set { Set(ref windowLogo, value); }
        }

        public string WindowTitle
        {
            get { return windowTitle; }
            set { Set(ref windowTitle, value); }
        }

        public bool IsDownLoad
        {
            get { return isDownLoad; }
            set { Set(ref isDownLoad, value); }
        }

        public System.Windows.Media.ImageSource DescribeImage
        {
            get { return describeImage; }
            set { Set(ref describeImage, value); }
        }

        public string DescribeStr
        {
            get { return describeStr; }
            set { Set(ref describeStr, value); }
        }
        public string DescribeAdditional
        {
            get { return describeAdditional; }
            set { Set(ref describeAdditional, value); }
        }

        public string DownLoadProgress
        {
            get { return downLoadProgress; }
            set { Set(ref downLoadProgress, value); }
        }

        public string RefuseStr
        {
            get { return refuseStr; }
            set { Set(ref refuseStr, value); }
        }

        public string AccessStr
        {
            get { return accessStr; }
            set { Set(ref accessStr, value); }
        }

        public RelayCommand RefusedCommand { get; private set; }

        public RelayCommand AccessCommand { get; private set; }

        public double ImageWidth
        {
            get { return imageWidth; }
            set { Set(ref imageWidth, value); }
        }

        public double ImageHeight
        {
            get { return imageHeight; }
            set { Set(ref imageHeight, value); }
        }

        public Thickness ImageMargin
        {
            get { return imageMargin; }
            set { Set(ref imageMargin, value); }
        }
        #endregion

        private ILog log = LogManager.GetLogger(typeof(PlugDownloadViewModel));

        /// <summary>
        /// obj is expected to be a PlugInfo. The localized entry is the one whose Lang equals the
        /// configured language, and its Name becomes the description.
        /// </summary>
        public PlugDownloadViewModel(object obj)
        {
            plugInfo = obj as PlugInfo;
            var localized = plugInfo.Plug_Localize.Find(x => x.Lang.Equals(PlugInfoHelper.GetSettingLanguage()));

            WindowLogo = ImageResFileHelper.GetMulianSvgImage("logo");
            // The margin is set through the application dispatcher, so it is assigned on the UI
            // thread and synchronously, before the constructor continues.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ImageMargin = new Thickness(13, 0, 0, 0);
            });
            ChangeLang();
            ImageWidth = 73;
            ImageHeight = 66;
            DescribeStr = localized.Name;
            // Only ids 422, 476 and 535 get an image and a hint; any other id leaves DescribeImage
            // and DescribeAdditional unset.
            if (plugInfo.Plug_id == 422)
            {
                DescribeAdditional = LangEx.Get("InstallTipsGraffiti");
                DescribeImage = ImageResFileHelper.GetMulianSvgImage("downloadRemote");
            }
            else if (plugInfo.Plug_id == 476)
            {
                DescribeImage = ImageResFileHelper.GetMulianSvgImage("downloadPlug");
                DescribeAdditional = LangEx.Get("InstallTipsRemote");
            }
            else if(plugInfo.Plug_id == 535)
            {
                DescribeImage = ImageResFileHelper.GetPngImage("remoteMax", true);
                DescribeAdditional = string.Empty;
            }

            IsDownLoad = false;
            RefusedCommand = new RelayCommand(RefusedCommandImp);
            // The download starts here from the constructor, so creating this view model begins it
            // at once without waiting for a click.
            AccessCommandImp();
        }

        #region 公共方法
        /// <summary>
        /// 多语言属性
        /// </summary>
        protected override void ChangeLang()
        {
            base.ChangeLang();
            WindowTitle = App.Name;
            RefuseStr = LangEx.Get("Cancel");
            AccessStr = LangEx.Get("Download");
        }
        private void InitInfoByID(int id)
        {

        }
        #endregion
        private void AccessCommandImp()
        {
            // The whole preparation, including file deletion and starting the download, runs
            // synchronously on the UI thread through the dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Without a PlugInfo there is nothing to fetch, so the dialog reports true
                // immediately.
                if (plugInfo == null)
                {
                    WindowResult = true;
                    return;
                }
                IsDownLoad = true;
                var downloadDir = AppSettings.PlugInDir;

                var installDir = Path.Combine(AppSettings.PlugInDir, plugInfo.Plug_dirName);
                log.InfoFormat("InstallPath : {0}", installDir);
                // Removes a previous copy of the lowercased executable name from the plug-in
                // folder. For ids other than 535 this is the same path InstallPlug later runs, so
                // only a newly downloaded file is installed there.
                if (File.Exists(Path.Combine(AppSettings.PlugInDir, plugInfo.Plug_execName.ToLower())))
                {
                    File.Delete(Path.Combine(AppSettings.PlugInDir, plugInfo.Plug_execName.ToLower()));
                }

                try
                {
                    // Every .exe directly in the plug-in folder is deleted, not just this
                    // plug-in's. Failures here are logged, and the download still proceeds.
                    if (!Directory.Exists(downloadDir))
                    {
                        Directory.CreateDirectory(downloadDir);
                    }
                    string[] files = Directory.GetFiles(downloadDir, "*.exe");
                    if (files.Length > 0)
                    {
                        foreach (string file in files)
                        {
                            File.Delete(file);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                }

                // Id 422 logs the drawing event names; every other id, including 476 and 535, logs
                // the remote ones.
                BehaviorData.AddEventEX(plugInfo.Plug_id == 422 ? "ModuleClickDrawing" : "ModuleClickRemote", plugInfo.Plug_id == 422 ? "downloadDrawing" : "downloadRemote", "1");

                DownLoadPlug();
            });
        }

        private void DownLoadPlug()
        {
            if (plugInfo == null)
            {
                return;
            }

            EasyHttp http = new EasyHttp();
            log.Info("start download!");
            // A failure to create the folder is only logged as a warning; the download is still
            // started.
            if (!Directory.Exists(AppSettings.PlugInDir))
            {
                try
                {
                    Directory.CreateDirectory(AppSettings.PlugInDir);
                    log.InfoFormat("PlugInDir:{0}", AppSettings.PlugInDir);
                }
                catch (Exception e)
                {
                    log.WarnFormat("Create PlugDirecotory Failed!  " + e.Message);
                }
            }
            // Returns without waiting; results come back through ProgressChangedDelegate and
            // CompletedDelegate.
            http.DownloadFileAsync(plugInfo.Plug_downloadUrl, ProgressChangedDelegate, CompletedDelegate, true, AppSettings.PlugInDir);
        }

        private void CompletedDelegate(object sender, EasyHttp.CompletedEventArgs e)
        {
            // On error, the shared PlugInfo is reset to 0 percent and not downloading, and the
            // dialog reports false without installing.
            if (e.Error != null)
            {
                log.Error(e.Error);
                plugInfo.CurrentPercent = 0d;
                plugInfo.Plug_Downloading = false;
                WindowResult = false;
                return;
            }

            plugInfo.Plug_Downloading = false;
            //install proc
            InstallPlug(plugInfo);
        }

        /// <summary>
        /// Runs the downloaded installer silently into PlugInDir/Plug_dirName and blocks until it
        /// exits. It then derives Plug_Installed from whether the executable exists in that folder.
        /// WindowResult is set to true whether or not the installer ran.
        /// </summary>
        private void InstallPlug(PlugInfo plugInfo)
        {
            plugInfo.Plug_name = LangEx.Get("PlugInstallTip");

            var process = new Process();
            var path = string.Empty;
            // Id 535 uses Plug_installName as the installer file; others use the lowercased
            // Plug_execName, matching the file deleted before the download.
            if (plugInfo.Plug_id == 535)
            {
                path = Path.Combine(AppSettings.PlugInDir, plugInfo.Plug_installName);
            }
            else
            {
                path = Path.Combine(AppSettings.PlugInDir, plugInfo.Plug_execName.ToLower());
            }
            var installDir = Path.Combine(AppSettings.PlugInDir, plugInfo.Plug_dirName);
            if (!Directory.Exists(installDir))
            {
                Directory.CreateDirectory(installDir);
            }

            if (File.Exists(path))
            {
                try
                {
                    // This early true is replaced below by the file-existence check, which decides
                    // the final value.
                    plugInfo.Plug_Installed = true;
                    process.StartInfo.FileName = path;
                    if (plugInfo.Plug_id == 535)
                    {
                        // There are two switch formats. For 535 the target folder follows /S /D=
                        // without quotes. Others get /verysilent with a quoted /DIR, plus the
                        // current language setting as /LANG.
                        process.StartInfo.Arguments = "/S /D=" + installDir;

                    }
                    else
                    {
                        process.StartInfo.Arguments = string.Format("/verysilent /DIR=\"{0}\" /LANG=\"{1}\"", installDir, AppSettings.Language);

                    }

                    process.Start();
                    // WaitForExit blocks the calling thread until the installer finishes, so the
                    // checks below see its result.
                    process.WaitForExit();
                    log.Info("Application installed successfully!");
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
            }
            else
            {
                log.Info("The file do not exists");
            }
            process.Dispose();

            // Checks PlugInDir/Plug_dirName/Plug_execName, with the name in its original case,
            // inside the install folder rather than the downloaded installer in PlugInDir.
            plugInfo.Plug_Installed = File.Exists(Path.Combine(AppSettings.PlugInDir, plugInfo.Plug_dirName, plugInfo.Plug_execName));
           
            // Plug_NeedUpdate is cleared only when Plug_LaunchedPath exists; otherwise it keeps
            // its previous value.
            if (File.Exists(plugInfo.Plug_LaunchedPath))
            {
                plugInfo.Plug_NeedUpdate = false;
            }
            WindowResult = true;

        }

        //下载进度
        private void ProgressChangedDelegate(object sender, EasyHttp.ProgressChangedEventArgs e)
        {
            // A progress of 42 shows as 42%...
            DownLoadProgress = $"{e.ProgressPercentage}%...";
        }

        /// <summary>
        /// Cancel only reports false; a download already started is not stopped here.
        /// </summary>
        private void RefusedCommandImp()
        {
            WindowResult = false;
        }
    }
}
