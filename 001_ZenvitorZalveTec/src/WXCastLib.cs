/*
 * Declares the native cast library's cdecl entry points and the types that cross into it. Text
 * sent to native code always travels as byte arrays that the caller encodes. Lists and codes come
 * back as native pointers that the caller must read, with counts written through ref. Events
 * arrive through the Set...Handler registrations, which take the delegate types declared below.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenvitor.ZalveTec
{
	/// <summary>
	/// It has no access modifier, so it is internal to the assembly.
	/// </summary>
	static class WXCastLib
	{
		/// <summary>
		/// Each byte array goes to native code as a pointer to its contents, and the declaration
		/// fixes no encoding, so the caller's encoding must match what the library reads.
		/// </summary>
		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int WXCastInit(byte[] name, byte[] appid, byte[] activeCode);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXCastUninit();

		/// <summary>
		/// Native code keeps only a function pointer, so the caller must hold a reference to each
		/// delegate for as long as callbacks may arrive, or the garbage collector can reclaim it;
		/// this holds for every Set...Handler call here.
		/// </summary>
		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXSetConnectedHandler(WXCastOnConnected callback);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXSetDisconnectedHandler(WXCastOnDisconnected callback);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXSetCaptureWindowStateChangedHandler(WXCastOnCaptureWindowState callback);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXSetDeviceListChangedHandler(WXCastOnDeviceListChanged callback);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXSetFirstVideoFrameHandler(WXCastOnFirstVideoFrame callback);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXCastSetCallback(WXCastCallback callback);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int WXCastAddDevice(byte[] name);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXCastTo(int deviceId);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXCastFrom(int deviceId);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXCastStop(int connectId);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXCastStartView(int connectId, int hwnd);

		/// <summary>
		/// Optional values are filled in at each call site, so WXCastGetCode() sends 6 and false,
		/// and the bool crosses as a 4-byte Win32 BOOL by default. The result points into native
		/// memory and must be copied out.
		/// </summary>
		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr WXCastGetCode(int length = 6, bool needFresh = false);

		/// <summary>
		/// CharSet.Unicode affects only string parameters, and this signature has none; the
		/// returned pointer and the count written through ref together describe the list.
		/// </summary>
		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern IntPtr WXGetWindowList(ref int count);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr WXGetMonitorList(ref int count);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXWindowCapture(byte[] name);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXMonitorCapture(int screen);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXDisplayRotate(int connectid, int rotate);

		/// <summary>
		/// The file path is a byte array like the other text here, so its encoding is the caller's
		/// choice.
		/// </summary>
		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXStartRecord(int connectid, byte[] recFilePath, int nFps, int soundType, int mode);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXStopRecord(int connectid);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXConfigSet(byte[] name, int mode);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXSetSenderQuality(int connectedId, int mode);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int WXAirplayQuality(int mode);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr vncviewerhwnd();

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr WXCastGetCodeEx();

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int WXAddMonitor();

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int WXRemoveMonitor();

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXSetDeviceName(byte[] name);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int WXCastInitVirtualDisplay();

		/// <summary>
		/// Native code writes the four edges through ref. WXSetRenderRect takes the same four
		/// floats in the same order.
		/// </summary>
		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXDetectBlackEdge(int connectid, ref float left, ref float top, ref float right, ref float bottom);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void WXSetRenderRect(int connectid, float left, float top, float right, float bottom);

		[DllImport("WXAmCast.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int WXSetMaxDeviceCount(int count);
	}

	/// <summary>
	/// C# structs are laid out sequentially by default, so the field order must match the native
	/// struct. ByValArray places runs of 64, 64 and 16 bytes inline, and Marshal.PtrToStructure
	/// fills each array to exactly that length.
	/// </summary>
	public struct WXDevice
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
		public byte[] name;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
		public byte[] ip;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] mirrorcode;
		public int port;
		public int type;
		public int id;
		public int features;
		public int mirrorport;
		/// <summary>
		/// A pointer-sized field, so the struct's size and padding differ between 32-bit and 64-bit
		/// processes.
		/// </summary>
		public IntPtr opaque;
	};

	/// <summary>
	/// Three inline byte runs of 255 each come to 765 bytes, with no padding because every element
	/// is a byte.
	/// </summary>
	public struct WindowInfo
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
		public byte[] name;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
		public byte[] thumb;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
		public byte[] window;
	}
	/// <summary>
	/// The cdecl convention declared on each delegate must match the convention the native library
	/// calls with.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void WXCastOnConnected(int deviceId, int connectId);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void WXCastOnDisconnected(int deviceId, int connectId, int status);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void WXCastOnCaptureWindowState(int connectId, int state);

	/// <summary>
	/// Native code passes a pointer together with an entry count; the data behind the pointer is
	/// only good to read during the callback unless it is copied.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void WXCastOnDeviceListChanged(System.IntPtr device, int count);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void WXCastOnFirstVideoFrame(int connectId, int width, int height);

	/// <summary>
	/// The delegate's CharSet is left at its Ansi default, so native code must pass an ANSI string
	/// for the log text.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void WXCastOnLogCallback(int level, string log);

	/// <summary>
	/// Four ints with the same layout as RECT, 16 bytes in all.
	/// </summary>
	public struct tagRECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	/// <summary>
	/// Explicit values, so casting an int from native code to this enum keeps its meaning even if
	/// the members are reordered.
	/// </summary>
	public enum WindowsEnums
	{
		AmCast = 0x00,
		Airplay = 0x01,
		Miracast = 0x02,
		AirplayPlay = 0x03,
		Dlna = 0x04
	}
}
