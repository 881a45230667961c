namespace Zenvitor.ZalveTec.Helper
{
    public enum HotKeyType
    {
        TopMost=0,
        ScreenShot,
        FullScreen,
        SimpleMode
    }

    /// <summary>
    /// Each action follows the order of HotKeyType, so that index maps to the same position here;
    /// None is last and has no matching type.
    /// </summary>
    public enum HotKeyAction
    {
        TopMostAction=0,
        ScreenShotAction,
        FullScreenAction,
        SimpleModeAction,
        None
    }
}
