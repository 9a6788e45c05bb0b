using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace callback.ZenteVan.Core.Utilities
{
	/// <summary>
	/// Runtime exception class
	/// </summary>
	public class RegistryException : Exception
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error"></param>
		public RegistryException(int error) : base("Registry operation failed with error: " + error.ToString()) { }
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message"></param>
		public RegistryException(string message) : base(message) { }
	}

	/// <summary>
	/// All .Net Registry API is extreamely mess. Old registry classes was deprecated, 
	/// new Microsoft.Win32.RegistryKey class fails in a case if .Net environment was compiled
	/// with incorrect Registry view options (X32 instead of X64 or vise versa).
	///  
	/// So in a result:
	///  
	/// 1) We're going to use the special Microsoft.Win32.RegistryKey.OpenBaseKey class factory 
	///    function for getting registry Key objects. 
	/// 2) We're going to use the direct access functions http://msdn.microsoft.com/en-us/library/windows/desktop/ms724911(v=vs.85).aspx
	///    for registry operations.
	/// </summary>
	internal class RegistryNative
	{
		[DllImport("advapi32.dll", SetLastError = false)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
		internal static extern int RegCloseKey(
			IntPtr hKey);

		[DllImport("advapi32", CharSet = CharSet.Auto, BestFitMapping = false)]
		internal static extern int RegCreateKeyEx(IntPtr hKey, string lpSubKey, int Reserved, string lpClass, int dwOptions, int samDesired, IntPtr lpSecurityAttributes, out IntPtr hkResult, out int lpdwDisposition);

		[DllImport("advapi32", CharSet = CharSet.Auto, BestFitMapping = false)]
		internal static extern int RegDeleteKey(IntPtr hKey, string lpSubKey);

		[DllImport("advapi32", CharSet = CharSet.Auto, BestFitMapping = false)]
		internal static extern int RegDeleteValue(IntPtr hKey, string lpValueName);

		[DllImport("advapi32", CharSet = CharSet.Auto, BestFitMapping = false)]
		internal static extern int RegEnumKeyEx(IntPtr hKey, int dwIndex, StringBuilder lpName, ref int lpcbName, int[] lpReserved, [Out] StringBuilder lpClass, int[] lpcbClass, long[] lpftLastWriteTime);

		[DllImport("advapi32", CharSet = CharSet.Auto, BestFitMapping = false)]
		internal static extern int RegEnumValue(IntPtr hKey, int dwIndex, StringBuilder lpValueName, ref int lpcbValueName, IntPtr lpReserved_MustBeZero, int[] lpType, byte[] lpData, int[] lpcbData);

		[DllImport("advapi32", CharSet = CharSet.Auto, BestFitMapping = false)]
		internal static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, int ulOptions, int samDesired, out IntPtr hkResult);

		[DllImport("advapi32", CharSet = CharSet.Auto, BestFitMapping = false)]
		internal static extern int RegQueryInfoKey(IntPtr hKey, [Out] StringBuilder lpClass, int[] lpcbClass, IntPtr lpReserved_MustBeZero, ref int lpcSubKeys, int[] lpcbMaxSubKeyLen, int[] lpcbMaxClassLen, int[] lpcValues, int[] lpcbMaxValueNameLen, int[] lpcbMaxValueLen, int[] lpcbSecurityDescriptor, int[] lpftLastWriteTime);

		[DllImport("advapi32", CharSet = CharSet.Auto, BestFitMapping = false)]
		internal static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, int[] lpReserved, ref int lpType, [Out] byte[] lpData, ref int lpcbData);

		[DllImport("advapi32", CharSet = CharSet.Auto, BestFitMapping = false)]
		internal static extern int RegSetValueEx(IntPtr hKey, string lpValueName, int Reserved, RegistryValueKind dwType, byte[] lpData, int cbData);
	}

	/// <summary>
	/// for Registry api
	/// </summary>
	public static class RegistryConstants
	{
		/// <summary>
		/// The unchecked cast keeps the 0x8000000x bit pattern as a negative int, and that is
		/// sign-extended into a 64-bit IntPtr, matching the predefined handle values on both 32-bit
		/// and 64-bit processes.
		/// </summary>
		public static IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((int)0x80000000));
		public static IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((int)0x80000001));
		public static IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));
		public static IntPtr HKEY_USERS = new IntPtr(unchecked((int)0x80000003));
		public static IntPtr HKEY_PERFORMANCE_DATA = new IntPtr(unchecked((int)0x80000004));
		public static IntPtr HKEY_CURRENT_CONFIG = new IntPtr(unchecked((int)0x80000005));

		public static int KEY_QUERY_VALUE = 0x01;
		public static int KEY_SET_VALUE = 0x02;
		public static int KEY_CREATE_SUB_KEY = 0x04;
		public static int KEY_ENUMERATE_SUB_KEYS = 0x08;
		public static int KEY_NOTIFY = 0x10;
		public static int KEY_CREATE_LINK = 0x20;
		/// <summary>
		/// These WOW64 flags choose the 32-bit or 64-bit registry view. They are OR-ed into the
		/// access mask when a key is opened.
		/// </summary>
		public static int KEY_WOW64_32KEY = 0x0200;
		public static int KEY_WOW64_64KEY = 0x0100;
		public static int KEY_WOW64_RES = 0x0300;

		public static int READ_CONTROL = 0x00020000;
		public static int SYNCHRONIZE = 0x00100000;
		public static int STANDARD_RIGHTS_READ = READ_CONTROL;
		public static int STANDARD_RIGHTS_WRITE = READ_CONTROL;
		public static int STANDARD_RIGHTS_ALL = 0x001F0000;
		/// <summary>
		/// SYNCHRONIZE is masked out because registry keys do not support it.
		/// </summary>
		public static int KEY_READ = ((STANDARD_RIGHTS_READ | KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY) & (~SYNCHRONIZE));
		public static int KEY_WRITE = ((STANDARD_RIGHTS_WRITE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY) & (~SYNCHRONIZE));
		public static int KEY_ALL_ACCESS = ((STANDARD_RIGHTS_ALL | KEY_QUERY_VALUE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY | KEY_CREATE_LINK) & (~SYNCHRONIZE));

		public static int ERROR_MORE_DATA = 234;
		public static int ERROR_NO_MORE_ITEMS = 259;
		public static int ERROR_FILE_NOT_FOUND = 2;
	}

	/// <summary>
	/// Registry entry abstraction
	/// </summary>
	public class Registry
	{
		public static readonly RegistryKey CurrentUser;
		public static readonly RegistryKey LocalMachine;
		public static readonly RegistryKey ClassesRoot;
		public static readonly RegistryKey Users;
		public static readonly RegistryKey PerformanceData;
		public static readonly RegistryKey CurrentConfig;

		/// <summary>
		/// Predefined registry hives and well known registry keys
		/// </summary>
		static Registry()
		{
			// These wrap predefined hive handles. Their view is neither fixed by a WOW64 flag nor
			// set by OpenBaseKey.
			CurrentUser = new RegistryKey(RegistryConstants.HKEY_CURRENT_USER);
			LocalMachine = new RegistryKey(RegistryConstants.HKEY_LOCAL_MACHINE);
			ClassesRoot = new RegistryKey(RegistryConstants.HKEY_CLASSES_ROOT);
			Users = new RegistryKey(RegistryConstants.HKEY_USERS);
			PerformanceData = new RegistryKey(RegistryConstants.HKEY_PERFORMANCE_DATA);
			CurrentConfig = new RegistryKey(RegistryConstants.HKEY_CURRENT_CONFIG);
		}
	}

	/// <summary>
	/// Registry entry abstraction to mimics .Net Framework Microsoft.Win32.RegistryKey behavior
	/// </summary>
	public class RegistryKey : IDisposable
    {
		private IntPtr _hKey;
		private bool _disposed;

        /// <summary>
        /// This object takes ownership of hKey and closes it in Close.
        /// </summary>
        internal RegistryKey(IntPtr hKey)
        {
			_hKey = hKey;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Clients explicitly call method Close() to release the underlying registry entry.
		/// </summary>
		public void Close()
		{
			// The handle is zeroed after it is closed, so repeated Close or Dispose calls never
			// close it twice. The predefined hive keys in Registry are shared by the whole
			// process, so they are never closed.
			if (_hKey != System.IntPtr.Zero && Array.IndexOf(new[] { Registry.CurrentUser, Registry.LocalMachine, Registry.ClassesRoot, Registry.Users, Registry.PerformanceData, Registry.CurrentConfig }, this) < 0)
			{
				RegistryNative.RegCloseKey(_hKey);
				_hKey = System.IntPtr.Zero;
			}
		}

		/// <summary>
		/// This function releases resources when it is called by Dispose
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// There is no finalizer, so a handle that is never disposed stays open until the
			// process ends.
			if (!_disposed)
			{
				if (disposing)
				{
					// Release managed resources
					Close();
				}
				_disposed = true;
			}
		}

		/// <summary>
		/// CurrentConfig is not mapped here, so OpenBaseKey throws for that hive.
		/// </summary>
		private static IntPtr HiveToHandle(RegistryHive hive)
		{
			IntPtr hResult = IntPtr.Zero;
			switch (hive)
			{
				case RegistryHive.CurrentUser:
					{
						hResult = RegistryConstants.HKEY_CURRENT_USER;
						break;
					}
				case RegistryHive.Users:
					{
						hResult = RegistryConstants.HKEY_USERS;
						break;
					}
				case RegistryHive.PerformanceData:
					{
						hResult = RegistryConstants.HKEY_PERFORMANCE_DATA;
						break;
					}
				case RegistryHive.ClassesRoot:
					{
						hResult = RegistryConstants.HKEY_CLASSES_ROOT;
						break;
					}
				case RegistryHive.LocalMachine:
					{
						hResult = RegistryConstants.HKEY_LOCAL_MACHINE;
						break;
					}
				default:
					throw new RegistryException("Unknownregistry hive");
			}
			return hResult;
		}

		private static int ViewToInt(RegistryView view)
		{
			int flags;
			switch (view)
			{
				case RegistryView.Registry32:
					{
						flags = RegistryConstants.KEY_WOW64_32KEY;
						break;
					}
				case RegistryView.Registry64:
					{
						flags = RegistryConstants.KEY_WOW64_64KEY;
						break;
					}
				default:
					{
						// Default means the process's own view: a 4-byte IntPtr means a 32-bit
						// process, so it reads the 32-bit view; otherwise it reads the 64-bit
						// view.
						flags = IntPtr.Size == 4 ? RegistryConstants.KEY_WOW64_32KEY : RegistryConstants.KEY_WOW64_64KEY;
						break;
					}
			}
			return flags;
		}

		private static void CheckResult(int res)
        {
			if (res != 0)
				throw new RegistryException(res);
        }

		private void CheckHandle()
        {
			if (_hKey == System.IntPtr.Zero)
				throw new RegistryException("Wrong registry handle value");
        }

		// Microsoft.Win32.RegistryKey methods

		/// <summary>
		/// Returns a RegistryKey object that represents the derived (child) key of a subkey.
		/// </summary>
		/// <param name="subkey">The name or path of the subkey to create or open.</param>
		/// <param name="writable">true if you need write access to the key; otherwise, false.</param>
		/// <returns></returns>
		public RegistryKey CreateSubKey(string subkey, bool writable = false)
		{
			CheckHandle();
			IntPtr hKey;
			// note: According to the documentation (Return value):
			//  "If the function fails and hkResult is NULL, the return value is a nonzero error code defined in Winerror.h.
			//   You can use the FormatMessage function with the FORMAT_MESSAGE_FROM_SYSTEM flag to get a generic description of the error."
			int flags = writable ? RegistryConstants.KEY_WRITE | RegistryConstants.KEY_READ : RegistryConstants.KEY_READ;
			int disposition;
			// Existing keys are opened instead of being created. The disposition result is not
			// used.
			CheckResult(RegistryNative.RegCreateKeyEx(_hKey, subkey, 0, null, 0, flags, System.IntPtr.Zero, out hKey, out disposition));
			return new RegistryKey(hKey);
		}

		/// <summary>
		/// Retrieves a specified subkey, and specifies whether write access is to be applied to the key.
		/// </summary>
		/// <param name="name">Thename or path of the subkey to create or open.</param>
		/// <param name="writable">True to indicate write access to the key.</param>
		/// <returns></returns>
		public RegistryKey OpenSubKey(string name, bool writable = false)
		{
			CheckHandle();
			// Write access is always combined with read access, so a writable key can also be
			// queried and enumerated.
			int flags = writable ? RegistryConstants.KEY_WRITE | RegistryConstants.KEY_READ : RegistryConstants.KEY_READ;
			IntPtr hKey;
			CheckResult(RegistryNative.RegOpenKeyEx(_hKey, name, 0, flags, out hKey));
			return new RegistryKey(hKey);
		}

		/// <summary>
		/// Opens the specified registry key, using the specified registry view.
		/// </summary>
		/// <param name="hive"></param>
		/// <param name="view"></param>
		/// <returns></returns>
		public static RegistryKey OpenBaseKey(RegistryHive hive, RegistryView view = RegistryView.Default)
        {
			IntPtr hKey = HiveToHandle(hive);
			int flags = ViewToInt(view);
			IntPtr hResult;
			// An empty subkey name opens the hive itself, so that the WOW64 view flag takes
			// effect. Full access is requested first, and read access is requested when full
			// access is refused.
			int res = RegistryNative.RegOpenKeyEx(hKey, string.Empty, 0, RegistryConstants.KEY_ALL_ACCESS | flags, out hResult);
			if (res != 0)
				res = RegistryNative.RegOpenKeyEx(hKey, string.Empty, 0, RegistryConstants.KEY_READ | flags, out hResult);
			CheckResult(res);
			return new RegistryKey(hResult);
		}

		private static object BufToInt(byte[] buf, int size)
		{
			// Only 4-byte (DWORD) and 8-byte (QWORD) data can be turned into a number; any other
			// size throws. The registry stores these values little-endian, so the bytes are
			// reversed only on a big-endian host before BitConverter reads them.
			switch (size)
			{
				case 4:
				case 8:
					{
						if (!BitConverter.IsLittleEndian)
							Array.Reverse(buf, 0, size);
						return size == 4 ? BitConverter.ToInt32(buf, 0) : BitConverter.ToInt64(buf, 0);
					}
			}
			throw new RegistryException("Wrong buffer length");
		}

		private static object BufToValue(byte[] buf, int size, int type)
		{
			switch ((RegistryValueKind)type)
			{
				case RegistryValueKind.String:
				case RegistryValueKind.ExpandString:
					return size >= 2 ? System.Text.Encoding.Unicode.GetString(buf, 0, size - 2) : string.Empty;
				case RegistryValueKind.MultiString:
					return System.Text.Encoding.Unicode.GetString(buf, 0, size).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
				case RegistryValueKind.DWord:
				case RegistryValueKind.QWord:
					return BufToInt(buf, size);
			}
			byte[] data = new byte[size];
			Array.Copy(buf, data, size);
			return data;
		}

		/// <summary>
		/// Deletes the specified value from this key.
		/// </summary>
		/// <param name="name">The name of the value to be deleted. The parameter is not case-sensitive.</param>
		public void DeleteValue(string name)
        {
			CheckHandle();
			CheckResult(RegistryNative.RegDeleteValue(_hKey, name));
		}

		/// <summary>
		/// Deletes the specified value from this key, and
		/// specifies whether an exception is raised if the value is not found.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="throwOnMissingValue">true to raise an exception if valueName does not exist; otherwise, false.</param>
		public void DeleteValue(string name, bool throwOnMissingValue)
        {
			CheckHandle();
			int result = RegistryNative.RegDeleteValue(_hKey, name);
			if (throwOnMissingValue)
				CheckResult(result);
			else
            {
				switch (result)
				{
					case 0:
					// Error 2 (file not found) means the value did not exist. When the caller did
					// not ask to be told about that, it is treated as success.
					case 2:
						break;
					default:
						CheckResult(result);
						break;
                }
            }
		}

		/// <summary>
		/// Sets the specified name/value pair on this registry key.
		/// </summary>
		/// <param name="name">The name of the value to store.</param>
		/// <param name="value">The data to be stored.</param>
		/// <param name="valueKind">The registry data type to use when storing the data.</param>
		public void SetValue(string name, object value, RegistryValueKind valueKind = RegistryValueKind.None)
        {
			CheckHandle();
			byte[] bufValue;
			// A null value writes zero bytes with whatever kind was given. Strings are written as
			// UTF-16 with a terminator. The kind must match the managed type; for example, a
			// long with DWord throws.
			if (value == null)
				bufValue = new byte[0];
			else if (valueKind == RegistryValueKind.String && value is string val)
				bufValue = System.Text.Encoding.Unicode.GetBytes(val + "\0");
			else if (valueKind == RegistryValueKind.DWord && (value is int || value is byte || value is Int16 || value is UInt16))
				bufValue = BitConverter.GetBytes(unchecked((uint)Convert.ToInt32(value)));
			else if (valueKind == RegistryValueKind.QWord && (value is int || value is byte || value is Int16 || value is UInt16 || value is Int64 || value is UInt64))
				bufValue = BitConverter.GetBytes(value is UInt64 ? (ulong)value : unchecked((ulong)Convert.ToInt64(value)));
			else
				throw new RegistryException("Unsupported value type");
			CheckResult(RegistryNative.RegSetValueEx(_hKey, name, 0, valueKind, bufValue, bufValue.Length));
		}

		/// <summary>
		/// Returns value with the specified payameters name associated with registry key
		/// </summary>
		/// <param name="valueName"></param>
		/// <returns></returns>
		public object GetValue(string valueName)
        {
			return GetValue(valueName, null);
		}

		/// <summary>
		/// Returns value with the specified payameters name associated with registry key
		/// </summary>
		/// <param name="valueName"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public object GetValue(string valueName, object defaultValue=null)
        {
			CheckHandle();

			int lpSize = 8; // estimated value size
			int lpType = 0;
			byte[] bufValue = new byte[lpSize];

			int err = RegistryNative.RegQueryValueEx(_hKey, valueName, null, ref lpType, bufValue, ref lpSize);
			// A first read of more than 8 bytes is repeated with the exact size, and the data is
			// decoded by its value type. For strings the trailing two-byte UTF-16 terminator is
			// cut off. For example, "ab" stores 6 bytes and decodes bytes 0..3.
			if (err == RegistryConstants.ERROR_MORE_DATA)
			{
				// Get a buffer that is big enough.
				bufValue = new byte[lpSize];
				err = RegistryNative.RegQueryValueEx(_hKey, valueName, null, ref lpType, bufValue, ref lpSize);
				CheckResult(err);
				return BufToValue(bufValue, lpSize, lpType);
            }
			// Any failure here, including a missing value, yields defaultValue rather than an
			// exception. Data of 8 bytes or fewer is decoded by its value type in the same way.
			if ((err != 0) || (lpSize == 0))
				return defaultValue;
			return BufToValue(bufValue, lpSize, lpType);
        }

		/// <summary>
		/// Chechs wether the Value is stored within registry
		/// </summary>
		/// <param name="valueName"></param>
		/// <returns></returns>
		public bool ValueExists(string valueName) 
        {
			CheckHandle(); 
			int lpSize = 8; // estimated value size
			int lpType = 0;
			byte[] bufValue = new byte[lpSize];

			int err = RegistryNative.RegQueryValueEx(_hKey, valueName, null, ref lpType, bufValue, ref lpSize);
			if ((err == RegistryConstants.ERROR_MORE_DATA) || (err == 0))
				return true;

			return false;
        }

		/// <summary>
		/// Retrieves an array of strings that contains all the subkey names
		/// </summary>
		/// <returns></returns>
		public string[] GetSubKeyNames()
        {
			CheckHandle();
			return GetSubKeyNamesInt(_hKey);
        }

		private string[] GetSubKeyNamesInt(IntPtr hKey)
        {
			// find number of subkeys and longest subkey's
			int nSubKeys = 0;
			int[] SubKeyMaxLength = new int[1];
			CheckResult(RegistryNative.RegQueryInfoKey(hKey, null, null, System.IntPtr.Zero, ref nSubKeys, SubKeyMaxLength, null, null, null, null, null, null));
			if (nSubKeys == 0)
				return new string[0];

			// create array of sub key names
			string[] result = new string[nSubKeys];
			StringBuilder SubKeyName = new StringBuilder(SubKeyMaxLength[0]);
			int nLength = 0;
			// Keys are enumerated by index against the count taken at the start. If keys are added
			// or removed while this runs, RegEnumKeyEx can fail, and CheckResult then throws.
			for (int i = 0; i < nSubKeys; ++i)
			{
				// The maximum length reported by RegQueryInfoKey leaves out the terminator, so one
				// character is added. nLength must be reset on every pass, because RegEnumKeyEx
				// overwrites it with the length of the name it just returned.
				nLength = SubKeyMaxLength[0] + 1;
				SubKeyName.EnsureCapacity(nLength);
				CheckResult(RegistryNative.RegEnumKeyEx(hKey, i, SubKeyName, ref nLength, null, null, null, null));
				result[i] = SubKeyName.ToString();
			}

			return result;
		}

		/// <summary>
		/// Deletes the specified subkey, and specifies whether an exception is raised if the
		/// subkey is not found.
		/// </summary>
		/// <param name="subkey">The subkey to delete. This string is not case-sensitive.</param>
		/// <param name="throwOnMissingSubKey">true to raise an exception if subkey does not exist; otherwise, false.</param>
		public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey=false)
        {
			CheckHandle();
			DeleteSubKeyTreeInt(_hKey, subkey, throwOnMissingSubKey);
		}

		private void DeleteSubKeyTreeInt(IntPtr hParent, string subkey, bool throwOnMissingSubKey)
        {
			IntPtr hKey;

			// open key
			int result = RegistryNative.RegOpenKeyEx(hParent, subkey, 0, RegistryConstants.KEY_READ | RegistryConstants.KEY_WRITE, out hKey);
			// A missing key ends the recursion quietly unless the caller asked for an exception.
			// Any other open failure always throws.
			if (result == RegistryConstants.ERROR_FILE_NOT_FOUND)
			{
				if (throwOnMissingSubKey)
					throw new RegistryException("Registry key not found: " + subkey);
				return;
			}
			CheckResult(result);
			// Children are deleted before their parent, because RegDeleteKey cannot remove a key
			// that still has subkeys. The child handle is closed on both the success path and the
			// failure path so that it never leaks.
			foreach (string subSubKey in GetSubKeyNamesInt(hKey))
			{
				try
				{
					DeleteSubKeyTreeInt(hKey, subSubKey, throwOnMissingSubKey);
				}
				catch
				{
					RegistryNative.RegCloseKey(hKey);
					throw;
				}
			}
			RegistryNative.RegCloseKey(hKey);

			// delete the key itself
			result = RegistryNative.RegDeleteKey(hParent, subkey);
			CheckResult(result);
		}

		/// <summary>
		/// Retrieves an array of strings that contains all the value names associated with this key.
		/// </summary>
		/// <returns></returns>
		public string[] GetValueNames()
        {
			CheckHandle();
			int nValue = 0;
			int ValueMaxLength;
			StringBuilder ValueName = new StringBuilder();
			List<string> valueNames = new List<string>();

			// build value name array
			while (true)
			{
				// The length is reset to 256 on every pass because RegEnumValue overwrites it with
				// the length of the name it returned. ERROR_MORE_DATA means the name did not fit,
				// and the call is retried with the size it reported.
				ValueMaxLength = 256;
				ValueName.EnsureCapacity(ValueMaxLength);
				var ret = RegistryNative.RegEnumValue(_hKey, nValue, ValueName, ref ValueMaxLength, IntPtr.Zero, null, null, null);
				if (ret == RegistryConstants.ERROR_MORE_DATA)
				{
					ValueName.EnsureCapacity(ValueMaxLength);
					ret = RegistryNative.RegEnumValue(_hKey, nValue, ValueName, ref ValueMaxLength, IntPtr.Zero, null, null, null);
					CheckResult(ret);
				}
				else if (ret == RegistryConstants.ERROR_NO_MORE_ITEMS)
				{
					break;
				}
				else if (ret != 0)
				{
					CheckResult(ret);
				}

				// This step is reached only after a successful call; ERROR_NO_MORE_ITEMS has
				// already left the loop.
				valueNames.Add(ValueName.ToString());
				nValue += 1;
			}
			return valueNames.ToArray();
		}
	}
}
