/*
 * Tracks active mirror connections in one shared static ObservableCollection and drives page
 * navigation from it. Adds and removes run on the application dispatcher. Adding an entry always
 * navigates to the Phone frame. Removing the last entry returns to the main page, and the first
 * time this happens it also resumes the main window and shows a promotion. The other members are
 * lookups by id or connection type.
 */
using System;
using System.Linq;
using Zenvitor.ZalveTec.Models;
using Zenvitor.ZalveTec.ViewModel;
using System.Collections.ObjectModel;
using ZalveTec;

namespace Zenvitor.ZalveTec.AppClasses
{
    public static class ConnectMgr
    {
        public static bool UsbConnected = false;

        /// <summary>
        /// AddConnectInfo and RemoveConnectInfo change this collection only on the dispatcher. The
        /// lookups iterate over an array copy.
        /// </summary>
        public static ObservableCollection<ConnectInfo> connectInfos = new ObservableCollection<ConnectInfo>(); //只记录镜像连接信息

        public static Action<int> OnActivateReceiveWindow;

        /// <summary>
        /// Stays 0 until the list first becomes empty. After that, later empty lists only navigate
        /// and skip the resume and promotion.
        /// </summary>
        private static int index = 0;

        public static void AddConnectInfo(int id, string name, ConnectType type)
        {
            App.Current.Dispatcher.Invoke(() => 
            {
                ConnectInfo connectInfo = new ConnectInfo()
                {
                    ConnectID = id,
                    ConnectName = name,
                    ConnectType = type
                };
                // Contains relies on ConnectInfo's equality to reject duplicates.
                if (!connectInfos.Contains(connectInfo))
                {
                    connectInfos.Add(connectInfo);
                }
                // Navigation runs even when the entry was not added.
                NavigationServiceHelper.NavigateToPage(FrameType.Phone, false, 0);
            });
        }

        public static string GetCurrentDeviceName(int id)
        {
            if (connectInfos.Count > 0)
            {
                foreach (ConnectInfo info in connectInfos)
                {
                    if (info.ConnectID == id)
                        return info.ConnectName;
                }
            }
            // A fixed default name is returned when the list is empty or no entry has this id.
            return "Letsview";
        }

        public static void RemoveConnectInfo(int id)
        {
            App.Current.Dispatcher.Invoke(() => 
            {
                ConnectInfo info = connectInfos.FirstOrDefault(o => o.ConnectID == id);
                if (info != null)
                {
                    connectInfos.Remove(info);
                    if (connectInfos.Count < 1)
                    {
                        if (index == 0)
                        {
                            index++;
                            ViewModelLocator.Instance.Main.ResumeMainWin();
                            Account.ShowPromoteLocal(2);
                        }
                        NavigationServiceHelper.NavigateToMainPage();
                    }
                }
            });
        }

        public static bool IsContainId(int id)
        {
            // The loop walks a copy, so a change to the collection during the scan cannot
            // invalidate the enumeration.
            ConnectInfo[] temp = connectInfos.ToArray();
            foreach (ConnectInfo info in temp)
            {
                if (info.ConnectID == id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removes every VNC sender entry. It does not switch to the UI dispatcher.
        /// </summary>
        public static void DisConnectedAllVNC()
        {
            // ToList takes the matches first, because removing from the collection while Where
            // still enumerates it would throw InvalidOperationException.
            foreach (ConnectInfo info in connectInfos.Where(o => o.ConnectType == ConnectType.SenderFormVNC).ToList())
                connectInfos.Remove(info);
        }

        public static bool IsContainWindowMirror()
        {
            ConnectInfo[] temp = connectInfos.ToArray();
            foreach (ConnectInfo info in temp)
            {
                if (info.ConnectType == ConnectType.SenderFormWXCast)
                    return true;
            }
            return false;
        }
    }
}
