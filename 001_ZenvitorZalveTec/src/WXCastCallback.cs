/*
 * Groups the native casting callbacks into one sequentially laid out struct, so the delegates are
 * marshaled as function pointers in declaration order.
 */
using System.Runtime.InteropServices;
namespace Zenvitor.ZalveTec
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WXCastCallback
    {
        public WXCastOnConnected onConnected;
        public WXCastOnDisconnected onDisconnected;
        public WXCastOnDeviceListChanged onDeviceListChanged;
        public WXCastOnFirstVideoFrame onFirstVideoFrame;
        public WXCastOnLogCallback onLogCallback;
        public WXCastOnCaptureWindowState onCaptureState;
    }
}
