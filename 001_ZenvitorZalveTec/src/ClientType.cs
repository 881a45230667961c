namespace Zenvitor.ZalveTec
{
    /// <summary>
    /// Device types; the values are the casting engine's device-type codes
    /// (see BehaviorData.GetDeviceType).
    /// </summary>
    public enum ClientType
    {
        WINDOWS = 0,
        MAC = 1,
        IOS = 2,
        ANDROID = 3,
        LINUX = 4,
        WIN_PHONE = 5,
        UNKNOWN = 6
    }
}
