namespace Zenvitor.ZalveTec.AppClasses
{
    /// <summary>
    /// Connection limits for received mirrors.
    /// </summary>
    public static class ConnectionHelper
    {
        /// <summary>
        /// Same cap as WXSetMaxDeviceCount: 4 devices when activated, otherwise 1.
        /// </summary>
        public static bool CanConnectMoreEquip
        {
            get { return ConnectMgr.connectInfos.Count < (Account.IsActived ? 4 : 1); }
        }
    }
}
