/*
 * Holds four shared static callback slots, one per WXCast event type; each stays null until
 * assigned.
 */
namespace Zenvitor.ZalveTec
{
    public static class CallbackMgr
    {
        public static WXCastOnConnected OnConnectedCallback;
        public static WXCastOnDisconnected OnDisconnectedCallback;
        public static WXCastOnDeviceListChanged OnDeviceListChangedCallback;
        public static WXCastOnFirstVideoFrame OnFirstVideoFrameCallback;
    }
}
