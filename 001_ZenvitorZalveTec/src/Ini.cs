/*
 * Reads and writes typed settings in a Windows INI file through the kernel32 profile functions.
 * Ini keeps only the file path, and every call goes back to the file with no caching. Each Get
 * overload passes its default as text to InnerIni.GetINI, then trims or parses the result and
 * returns the default when the text is empty or does not parse. Each Write overload turns the
 * value into text and hands it to WriteINI. WriteINI's status is discarded, so failures go
 * unreported.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Zenvitor.ZalveTec
{
	class Ini
	{
		/// <summary>
		/// Turns exceptions from the native calls into plain results: an empty string when reading,
		/// -1 when writing.
		/// </summary>
		private class InnerIni
		{
			[DllImport("kernel32", CharSet = CharSet.Unicode)]
			private static extern int GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

			[DllImport("kernel32", CharSet = CharSet.Unicode)]
			private static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);

			/// <summary>
			/// 读取Ini配置文件
			/// </summary>
			/// <param name="Section">数据区结点名</param>
			/// <param name="Key">数据项键名</param>
			/// <param name="Value">缺省值</param>
			/// <param name="FileName">Ini文件路径</param>
			/// <returns>数据值，没有读到返回Value缺省值；文件不存在或出错返回空字符串</returns>
			public static String GetINI(String Section, String Key, String Value, String FileName)
			{
				// When the file is missing, the result is an empty string rather than Value, so
				// callers see the same result as for an error.
				if (File.Exists(FileName))
				{
					try
					{
						StringBuilder retVal = null;
						int result;
						// The buffer is doubled before the first call, so the first read uses 2048
						// characters.
						int size = 1024;
						do
						{
							size *= 2;
							retVal = new StringBuilder(size);
							result = GetPrivateProfileString(Section, Key, Value, retVal, retVal.Capacity, FileName);
						}
						while (result >= retVal.Capacity - 1);
						return retVal.ToString();
					}
					catch
					{
					}
				}
				return "";
			}
			/// <summary>
			/// 写Ini配置文件
			/// </summary>
			/// <param name="Section">数据区结点名</param>
			/// <param name="Key">数据项键名</param>
			/// <param name="Value">键值（数据值）</param>
			/// <param name="FileName">Ini文件路径</param>
			/// <returns>状态标识，非0成功，0失败，-1表示出现异常</returns>
			public static long WriteINI(String Section, String Key, String Value, String FileName)
			{
				try
				{
					return WritePrivateProfileString(Section, Key, Value, FileName);
				}
				catch
				{
				}
				return -1;
			}
		}

		public string IniFilePath { get; private set; }
		public Ini(string iniFilePath)
		{
			IniFilePath = iniFilePath;
		}

		#region get
		public string Get(string section, string keyName, string defaultValue)
		{
			// A value made only of whitespace trims to empty and yields defaultValue.
			var result = InnerIni.GetINI(section, keyName, defaultValue, IniFilePath).Trim();
			if (!string.IsNullOrEmpty(result))
			{
				return result;
			}

			return defaultValue;
		}

		public int Get(string section, string keyName, int defaultValue)
		{
			var result = 0;
			if (int.TryParse(InnerIni.GetINI(section, keyName, defaultValue.ToString(), IniFilePath), out result))
			{
				return result;
			}

			return defaultValue;
		}

		public float Get(string section, string keyName, float defaultValue)
		{
			float result = 0;
			// ToString and TryParse both use the current culture, so values are written and read
			// with the same decimal separator.
			if (float.TryParse(InnerIni.GetINI(section, keyName, defaultValue.ToString(), IniFilePath), out result))
			{
				return result;
			}

			return defaultValue;
		}

		public long Get(string section, string keyName, long defaultValue)
		{
			long result = 0;
			if (long.TryParse(InnerIni.GetINI(section, keyName, defaultValue.ToString(), IniFilePath), out result))
			{
				return result;
			}

			return defaultValue;
		}

		public bool Get(string section, string keyName, bool defaultValue)
		{
			var result = InnerIni.GetINI(section, keyName, defaultValue.ToString(), IniFilePath).ToLower().Trim();
			if (!string.IsNullOrEmpty(result))
			{
				// Any non-empty text other than "true", in any letter case, gives false. For
				// example, "1" returns false.
				return result == "true";
			}
			return defaultValue;
		}

		public bool IsContainKey(string section, string keyName)
		{
			// A key whose value is blank or whitespace reports false, and so does a missing file.
			var result = InnerIni.GetINI(section, keyName, string.Empty, IniFilePath).ToLower().Trim();
			return !string.IsNullOrEmpty(result);
		}

		public Color Get(string section, string keyName, Color defaultValue)
		{
			var result = InnerIni.GetINI(section, keyName, "", IniFilePath).Trim();
			if (string.IsNullOrEmpty(result))
				return defaultValue;

			var value = 0;
			if (int.TryParse(result, out value))
			{
				// The number is read as packed ARGB, the same form Write produces with ToArgb. For
				// example, -16777216 becomes opaque black.
				return Color.FromArgb(value);
			}
			return defaultValue;
		}
		#endregion

		#region write
		public void Write(string section, string keyName, string strValue)
		{
			InnerIni.WriteINI(section, keyName, strValue, this.IniFilePath);
		}

		public void Write(string section, string keyName, bool boolValue)
		{
			InnerIni.WriteINI(section, keyName, boolValue.ToString(), this.IniFilePath);
		}

		public void Write(string section, string keyName, int intValue)
		{
			InnerIni.WriteINI(section, keyName, intValue.ToString(), this.IniFilePath);
		}

		public void Write(string section, string keyName, float floatValue)
		{
			InnerIni.WriteINI(section, keyName, floatValue.ToString(), this.IniFilePath);
		}

		public void Write(string section, string keyName, long longValue)
		{
			InnerIni.WriteINI(section, keyName, longValue.ToString(), this.IniFilePath);
		}

		public void Write(string section, string keyName, Color colValue)
		{
			InnerIni.WriteINI(section, keyName, colValue.ToArgb().ToString(), this.IniFilePath);
		}
		#endregion
	}
}
