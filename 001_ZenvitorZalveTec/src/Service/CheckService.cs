/*
 * Declares cdecl entry points in a native checker library that report network speed and firewall
 * state; each returns an int.
 */
using System.Runtime.InteropServices;

namespace Zenvitor.ZalveTec.Service
{
    public static class CheckService
	{
		/// <summary>
		/// Native code writes both 64-bit counters through ref, and with SetLastError false,
		/// GetLastWin32Error tells nothing about these calls.
		/// </summary>
		[DllImport("libschecker.dll", SetLastError = false, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SChecker_GetNetSpeed(ref long dwUpload, ref long dwDownload);

		[DllImport("libschecker.dll", SetLastError = false, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SChecker_FirewallEnable();

		/// <summary>
		/// Strings go to native code as null-terminated UTF-16, and arguments left out take their
		/// defaults at each call site.
		/// </summary>
		[DllImport("libschecker.dll", SetLastError = false, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SChecker_FirewallAppIsEnable([In, MarshalAs(UnmanagedType.LPWStr)] string szAppName, [In, MarshalAs(UnmanagedType.LPWStr)] string dir = "in", [In, MarshalAs(UnmanagedType.LPWStr)]string type = "");
	}
}
