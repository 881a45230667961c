using System;
namespace Zenvitor.ZalveTec.AppClasses
{
	/// <summary>
	/// Values match the Win32 PROCESS_DPI_AWARENESS constants and must not be renumbered.
	/// </summary>
	public enum PROCESS_DPI_AWARENESS
	{
		PROCESS_DPI_UNAWARE = 0,
		PROCESS_SYSTEM_DPI_AWARE = 1,
		PROCESS_PER_MONITOR_DPI_AWARE = 2
	}

	/// <summary>
	/// Negative values match the Win32 DPI_AWARENESS_CONTEXT pseudo-handles.
	/// </summary>
	public enum DpiAwarenessContext
	{
		DPI_AWARENESS_CONTEXT_UNAWARE = -1,
		DPI_AWARENESS_CONTEXT_SYSTEM_AWARE = -2,
		DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE = -3,
		DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = -4,
		DPI_AWARENESS_CONTEXT_UNAWARE_GDISCALED = -5
	}

	/// <summary>
	/// 矩形
	/// </summary>
	public struct RECT
	{
		/// <summary>
		/// 左
		/// </summary>
		public int left;

		/// <summary>
		/// 上
		/// </summary>
		public int top;

		/// <summary>
		/// 右
		/// </summary>
		public int right;

		/// <summary>
		/// 下
		/// </summary>
		public int bottom;
	}

	/// <summary>
	/// 枚举窗口回调
	/// </summary>
	/// <param name="hwnd">窗口标识</param>
	/// <param name="lParam">传入值</param>
	public delegate int EnumWindowsProc(System.IntPtr hwnd, int lParam);
	/// <summary>
	/// cbSize must be set to the marshalled size of this struct before it is passed to the shell.
	/// </summary>
	public struct APPBARDATA
	{
		public int cbSize;
		public IntPtr hwnd;
		public int uCallbackMessage;
		public int uEdge;
		public RECT rc;
		public IntPtr lParam; // message specific
	}
}
