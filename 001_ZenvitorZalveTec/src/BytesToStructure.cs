/*
 * Declares interop and support types: a WINDOWINFO struct whose fields follow the Win32 structure
 * of that name, an image-resource interface, GetWindow command codes, and a ScreenInfo struct
 * holding two fixed-size byte buffers.
 */
using System;
using System.Runtime.InteropServices;
namespace Zenvitor.ZalveTec
{
    public struct WINDOWINFO
    {
        public uint cbSize;
        public tagRECT rcWindow;
        public tagRECT rcClient;
        public uint dwStyle;
        public uint dwExStyle;
        public uint dwWindowStatus;
        public uint cxWindowBorders;
        public uint cyWindowBorders;
        public UInt16 atomWindowType;
        public UInt16 wCreatorVersion;
    }

    internal interface IResTable
    {
        System.Drawing.Image Excel { get; }
        System.Drawing.Image Pdf { get; }
        System.Drawing.Image PPT { get; }
        System.Drawing.Image Text { get; }
        System.Drawing.Image Word { get; }
        System.Drawing.Image Logo{get;}
    }

    internal enum GetWindowCmd : uint
    {
        /// <summary>
        /// These values match the Win32 GW_* constants that GetWindow accepts.
        /// </summary>
        GW_HWNDFIRST = 0,
        GW_HWNDLAST = 1,
        GW_HWNDNEXT = 2,
        GW_HWNDPREV = 3,
        GW_OWNER = 4,
        GW_CHILD = 5,
        GW_ENABLEDPOPUP = 6
    }

    public struct ScreenInfo
    {
        /// <summary>
        /// ByValArray with SizeConst 255 marshals each array inline as exactly 255 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public Byte[] name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public Byte[] thumb;
        public int screen;
    }

}
