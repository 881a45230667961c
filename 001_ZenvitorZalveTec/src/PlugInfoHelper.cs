/*
 * Loads add-on descriptions from JSON on a background task. Each one is localized and checked for
 * install state, version and update need, then added to the observable plugInfos list on the UI
 * thread. The UI builds its module tiles with InitInfo. StartPlug maps a tile's frame type to an
 * add-on id through GetFrameTypeId, offers a download dialog when the add-on is missing or
 * outdated, and launches the executable unless an earlier launch is still running. Launched
 * process ids are kept in plugProcessIds so that StartPlug can skip a second launch and ClosePlug
 * can kill them all. Because loading is asynchronous, lookups made before it finishes return null.
 */
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.Helper;
using Zenvitor.ZalveTec.Models;
using Zenvitor.ZalveTec.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Zenvitor.ZalveTec
{
    public static class PlugInfoHelper
    {
        /// <summary>
        /// Filled from a background task, so items arrive after InitialData returns; each is added
        /// on the UI thread.
        /// </summary>
        public static ObservableCollection<PlugInfo> plugInfos = new ObservableCollection<PlugInfo>();

        /// <summary>
        /// Rebuilt by InitInfo and empty until then, so GetModuleChooseInfoById returns null before
        /// the first InitInfo call.
        /// </summary>
        private static List<ModuleChooseInfo> moduleChooseInfos = new List<ModuleChooseInfo>();

        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(PlugInfoHelper));

        /// <summary>
        /// Maps an add-on id to the process id of its last launch. Entries are overwritten on
        /// relaunch and are not removed when the process ends or is killed.
        /// </summary>
        private static Dictionary<int, int> plugProcessIds = new Dictionary<int, int>();

        private const string passportFileName = "passport.userinfo";

        /// <summary>
        /// The try only covers starting the task; an exception thrown inside the async body, such
        /// as bad JSON, ends the loading and is logged when the task faults.
        /// </summary>
        public static void InitialData()
        {
            try
            {
                Task.Factory.StartNew(new Func<Task>(async () =>
                        {
                            // A null JSON string or a missing Products list throws here and ends
                            // the whole load.
                            PlugInJsonInfo plugInJsonInfo = JsonConvert.DeserializeObject<PlugInJsonInfo>(InitPlugInfoFromJson());
                            foreach (PlugInfo plugInfo in plugInJsonInfo.Products)
                            {
                                LocalizeLayout(plugInfo);
                                // Plug_Installed just records whether the built launch path exists
                                // at load time.
                                plugInfo.Plug_LaunchedPath = Path.Combine(AppSettings.PlugInDir, plugInfo.Plug_dirName, plugInfo.Plug_execName);
                                plugInfo.Plug_Installed = File.Exists(plugInfo.Plug_LaunchedPath);
                                plugInfo.Version = UpdateHelper.GetVersion(plugInfo.Plug_LaunchedPath);
                                // Each update check is awaited in turn, so add-ons appear one at a
                                // time and a slow check delays all the later ones.
                                plugInfo.Plug_NeedUpdate = await UpdateHelper.CheckUpdateAsync(plugInfo);
                                // Invoke blocks this loop until the UI thread has added the item,
                                // because bound WPF views reject collection changes made on other
                                // threads by default.
                                System.Windows.Application.Current.Dispatcher.Invoke(() => plugInfos.Add(plugInfo));
                            }
                        })).Unwrap().ContinueWith(t => log.ErrorFormat("get pluginfo error,msg = {0} ", t.Exception.InnerException.Message), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("get pluginfo error,msg = {0} ", ex.Message);
            }
        }

        public static PlugInfo GetPlugInfoById(int id)
        {
            // A linear scan by Plug_id. It returns null while the list is empty or when no add-on
            // has that id, and if ids repeat, the first match wins.
            if (plugInfos.Count > 0)
            {
                foreach (PlugInfo p in plugInfos)
                {
                    if (p.Plug_id == id) return p;
                }
            }
            return null;
        }

        public static int GetFrameTypeId(FrameType type)
        {
            int result;
            // 476, 422 and 535 are the Plug_id values that StartPlug and InitInfo compare against.
            // Every other frame type gives 0.
            switch (type)
            {
                case FrameType.RemoteCast:
                    result = 476;
                    break;
                case FrameType.Drawing:
                    result = 422;
                    break;
                case FrameType.Remote:
                    result = 535;
                    break;
                default:
                    result = 0;
                    break;
            }
            return result;
        }

        public static string GetSettingLanguage()
        {
            string result;
            // Only these seven language names pass through. Anything else, including null, falls
            // back to "English", the same fallback LocalizeLayout uses.
            switch (AppSettings.Language)
            {
                case "ChineseSimplified":
                case "Japanese":
                case "ChineseTraditional":
                case "Spanish":
                case "Portuguese":
                case "French":
                case "German":
                    result = AppSettings.Language;
                    break;
                default:
                    result = "English";
                    break;
            }
            return result;
        }

        public static ModuleChooseInfo GetModuleChooseInfoById(FrameType type)
        {
            return moduleChooseInfos.FirstOrDefault(o => o.FrameTypeTag == type);
        }

        public static void StartPlug(ModuleChooseInfo info)
        {
            // This lookup replaces whatever InitInfo stored, which is null for add-ons that had
            // not loaded when InitInfo ran.
            info.PlugInfoDetail = GetPlugInfoById(GetFrameTypeId(info.FrameTypeTag));
            PlugInfo pluginfo = info.PlugInfoDetail;
            if (pluginfo != null)
            {
                if (pluginfo.Plug_Installed == false || pluginfo.Plug_NeedUpdate)
                {
                    // The dialog result is not used. Plug_Installed is read again below, so the
                    // launch goes ahead whenever the add-on counts as installed after the dialog
                    // closes, even if it still needs an update.
                    bool? result = (new Views.EquityDialogWindow(new ViewModel.PlugDownloadViewModel(pluginfo))
                    {
                        Owner = global::ZalveTec.MainWindow.Instance
                    }).ShowDialog();
                }

                if (pluginfo.Plug_Installed)
                {
                    bool start = true;
                    DelegateHelper.UpdatePlugBtnName?.Invoke();
                    string plugDir = AppSettings.PlugInDir;
                    string pluginPath = Path.Combine(plugDir, pluginfo.Plug_dirName);
                    // This is the parent of the user app-data folder, taken as everything before
                    // its last backslash, so C:\a\b\c gives C:\a\b. A path with no backslash makes
                    // LastIndexOf return -1, and Substring then throws.
                    string zenvitorPath = AppSettings.UserAppDataPath.Substring(0, AppSettings.UserAppDataPath.LastIndexOf("\\"));
                    string passportFilePath = Path.Combine(zenvitorPath, pluginfo.Plug_LogPath, passportFileName);
                    string letsviewPath = Path.Combine(zenvitorPath, "LetsView", passportFileName);
                    if (Account.IsLogged)
                    {
                        // Plug_LogPath comes from the add-on data, so the combined path is checked
                        // to stay under that parent folder before it is passed on.
                        if (!IsInsideFolder(zenvitorPath, passportFilePath))
                        {
                            log.ErrorFormat("invalid licence path {0}", passportFilePath);
                        }
                        else if (File.Exists(letsviewPath))
                        {
                            try
                            {
                                var ret = Zenvitor.CommUtilities.Native.Passport.Passport.Instance.CopyLicence(passportFilePath);
                                log.Info($"VideoEditingCommandImpl copyret:{ret}");
                            }
                            catch (Exception ex)
                            {
                                log.ErrorFormat("CopyLicense err--- {0}", ex.Message);
                            }
                        }
                        else
                        {
                            log.ErrorFormat("can not find the file {0}", letsviewPath);
                        }
                    }
                    // If the recorded process no longer exists, GetProcessById throws and start
                    // goes back to true. A live process blocks a second launch.
                    if (plugProcessIds.ContainsKey(pluginfo.Plug_id))
                    {
                        try
                        {
                            System.Diagnostics.Process.GetProcessById(plugProcessIds[pluginfo.Plug_id]);
                            start = false;
                        }
                        catch (Exception)
                        {
                            start = true;
                        }
                    }
                    if (start)
                    {
                        string path = Path.Combine(pluginPath, pluginfo.Plug_execName);
                        // The executable must lie under the add-on directory and exist. Otherwise
                        // nothing is launched and nothing is logged.
                        if (IsInsideFolder(plugDir, path) && File.Exists(path))
                        {
                            // Add-on 535 needs a signed-in account. The login is shown, and if the
                            // user is still not signed in afterwards, the launch is abandoned.
                            if (!Account.IsLogged && pluginfo.Plug_id == 535)
                            {
                                Account.DisplayLogin(-1);
                                if (!Account.IsLogged) return;
                            }
                            // The argument is the fixed word LiveAndLearn followed by the raw
                            // language setting, not the value from GetSettingLanguage.
                            System.Diagnostics.Process p = System.Diagnostics.Process.Start(path, "LiveAndLearn " + AppSettings.Language);
                            if (pluginfo.Plug_id == 422)
                            {
                                BehaviorData.AddEventEX("ModuleClickDrawing", "startDrawing", "1");
                            }
                            else if (pluginfo.Plug_id == 535)
                            {
                                BehaviorData.AddEventEX("ModuleClickRemote", "startRemoteDesk", "1");
                            }
                            else
                            {
                                BehaviorData.AddEventEX("ModuleClickRemote", "startRemote", "1");
                            }
                            // Whether the entry is new or already there, this launch's process id
                            // replaces it.
                            if (!plugProcessIds.ContainsKey(pluginfo.Plug_id))
                            {
                                plugProcessIds.Add(pluginfo.Plug_id, p.Id);
                            }
                            else
                            {
                                plugProcessIds[pluginfo.Plug_id] = p.Id;
                            }
                            // Dispose releases only this process handle. The add-on keeps running,
                            // and its stored Id is what later checks and ClosePlug use.
                            p.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Kills every recorded add-on process; a failure, for example an exited process, is
        /// skipped silently and the rest are still killed.
        /// </summary>
        public static void ClosePlug()
        {
            try
            {
                if (plugProcessIds.Count > 0)
                {
                    // The ids are copied into a list first. The dictionary itself is left
                    // unchanged after the kills.
                    List<int> processIds = plugProcessIds.Values.ToList();
                    if (processIds.Count > 0)
                    {
                        foreach (int processId in processIds)
                        {
                            try
                            {
                                System.Diagnostics.Process processById = System.Diagnostics.Process.GetProcessById(processId);
                                processById.Kill();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public static List<ModuleChooseInfo> InitInfo()
        {
            // Each call starts a new list, replacing the one GetModuleChooseInfoById reads. The
            // screen-mirror tile comes first and has no add-on.
            moduleChooseInfos = new List<ModuleChooseInfo>();
            moduleChooseInfos.Add(new ModuleChooseInfo
            {
                ModuleBackground = ImageResFileHelper.GetPngImage("localMirrorBackground", true),
                ModuleImage = ImageResFileHelper.GetMulianSvgImage("localMirror"),
                ModuleName = Localization.LangEx.Get("ScreenImage"),
                ModuleDescribe = Localization.LangEx.Get("ScreenImageMean"),
                FrameTypeTag = FrameType.PinCode,
                PlugInfoDetail = null
            });


            // The remote-cast tile is added only outside the Chinese region, so the list holds
            // three or four tiles.
            if (!Account.IsChineseRegion)
            {
                moduleChooseInfos.Add(new ModuleChooseInfo
                {
                    ModuleBackground = ImageResFileHelper.GetPngImage("remoteCastBackground", true),
                    ModuleImage = ImageResFileHelper.GetMulianSvgImage("remoteCast"),
                    ModuleName = Localization.LangEx.Get("RemoteScreen"),
                    ModuleDescribe = Localization.LangEx.Get("RemoteScreenMean"),
                    FrameTypeTag = FrameType.RemoteCast,
                    PlugInfoDetail = GetPlugInfoById(476)
                });
            }
            moduleChooseInfos.Add(new ModuleChooseInfo
            {
                ModuleBackground = ImageResFileHelper.GetPngImage("drawingBackground", true),
                ModuleImage = ImageResFileHelper.GetMulianSvgImage("drawing"),
                ModuleName = Localization.LangEx.Get("Graffiti"),
                ModuleDescribe = Localization.LangEx.Get("GraffitiMean"),
                FrameTypeTag = FrameType.Drawing,
                PlugInfoDetail = GetPlugInfoById(422)
            });

            // The USB tile reuses the drawing background image, has an empty description and no
            // add-on, and carries the free-trial label.
            moduleChooseInfos.Add(new ModuleChooseInfo
            {
                ModuleBackground = ImageResFileHelper.GetPngImage("drawingBackground", true),
                ModuleImage = ImageResFileHelper.GetMulianSvgImage("UsbControl"),
                ModuleName = Localization.LangEx.Get("antiControlAndroid"),
                ModuleDescribe = string.Empty,
                FrameTypeTag = FrameType.Usb,
                PlugInfoDetail = null,
                LimitFree = Localization.LangEx.Get("freeTrial"),
                LimitFreeEnable = true
            });

            return moduleChooseInfos;
        }

        /// <summary>
        /// Falls back to the English entry when none matches the language; throws if that is
        /// missing too, because Find then returns null.
        /// </summary>
        private static void LocalizeLayout(PlugInfo plug)
        {
            PlugLocalize plugLocalize = plug.Plug_Localize.Find((PlugLocalize x) => x.Lang.Equals(GetSettingLanguage()))
                ?? plug.Plug_Localize.Find((PlugLocalize x) => x.Lang.Equals("English"));
            plug.Plug_Describe = plugLocalize.Describe;
            // Plug_Tips gets the same localized text for every add-on.
            plug.Plug_Tips = Localization.LangEx.Get("PlugInHelper");
            plug.Plug_name = plugLocalize.Name;
        }

        private static string InitPlugInfoFromJson()
        {
            return JsonHelper.GetJsonInfo();
        }

        private static bool IsInsideFolder(string baseDir, string path)
        {
            // A null or empty base directory stands for the current working directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator stops a sibling folder whose name starts the same way from
            // matching: with root C:\plug\, a path in C:\plugins\ does not match.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            // Both paths are fully resolved first, so any .. segments are collapsed before
            // comparing. The comparison ignores case, as Windows paths do.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
