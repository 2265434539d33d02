/*
 * Reads and writes the Windows registry through advapi32 calls that OR the WOW64_64Key or
 * WOW64_32Key flag into the access mask, so a process reaches the 64-bit or the 32-bit view
 * whatever its own bitness. The public extension methods turn the RegistryKey's name into a
 * predefined hive handle with GetRegHiveFromString. They then pass it to private helpers that open
 * a SafeRegistryHandle, make the native call and close the handle in a finally block. Read
 * failures come back as false, an empty string or an empty list, while the two write methods
 * return void and report nothing. No state is kept between calls, but a value can only be set on a
 * key that already exists, so a new key needs CreateSubKey64 before RegSetValue64.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using Microsoft.Win32;

namespace Dalrotia.OE.WinCore.Utility
{
  public static class RegistryWow64
  {
    #region Registry support for x64 and x86
    /// <summary>
    /// Holds the advapi32 imports with the structs, flags and hive handles they take; every import
    /// returns a Win32 error code where 0 means success, and the helpers below test exactly that.
    /// </summary>
    private static class NativeMethods
    {
      //see http://msdn.microsoft.com/en-us/library/windows/desktop/ms724897(v=vs.85).aspx
      public struct SECURITY_ATTRIBUTES
      {
        /// <summary>
        /// Must hold the struct's marshalled size; CreateSubKey fills it with Marshal.SizeOf before
        /// the call.
        /// </summary>
        public int nLength;
        public IntPtr lpSecurityDescriptor;
        public int bInheritHandle;
      }

      //see http://www.pinvoke.net/default.aspx/advapi32/RegCreateKeyEx.html
      [Flags]
      public enum RegOption
      {
        /// <summary>
        /// Flags that may be combined; only NonVolatile is passed, so created keys persist across
        /// restarts.
        /// </summary>
        NonVolatile = 0x0,
        Volatile = 0x1,
        CreateLink = 0x2,
        BackupRestore = 0x4,
        OpenLink = 0x8
      }

      /// <summary>
      /// Access mask values; the WOW64 bits are ORed with the rights to choose which registry view
      /// the key is opened in.
      /// </summary>
      public enum RegSAM
      {
        QueryValue = 0x0001,
        SetValue = 0x0002,
        CreateSubKey = 0x0004,
        EnumerateSubKeys = 0x0008,
        Notify = 0x0010,
        CreateLink = 0x0020,
        WOW64_32Key = 0x0200,
        WOW64_64Key = 0x0100,
        WOW64_Res = 0x0300,
        Read = 0x00020019,
        Write = 0x00020006,
        Execute = 0x00020019,
        AllAccess = 0x000f003f
      }

      /// <summary>
      /// Written by RegCreateKeyEx to say whether the key was newly created or already existed.
      /// </summary>
      public enum RegResult
      {
        CreatedNewKey = 0x00000001,
        OpenedExistingKey = 0x00000002
      }

      /// <summary>
      /// samDesired is an int, so callers cast each RegSAM value to int before combining them.
      /// </summary>
      [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
      public static extern uint RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out SafeRegistryHandle phkResult);

      [DllImport("Advapi32.dll")]
      public static extern uint RegCloseKey(IntPtr hKey);

      /// <summary>
      /// lpcbData is a byte count on input and receives the size of the data on return.
      /// </summary>
      [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
      public static extern int RegQueryValueEx(SafeRegistryHandle hKey, string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, StringBuilder lpData, ref uint lpcbData);

      [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      public static extern Int32 RegCreateKeyEx(
          UIntPtr hKey,
          string lpSubKey,
          Int32 Reserved,
          string lpClass,
          RegOption dwOptions,
          [In] RegSAM samDesired,
          [In] ref SECURITY_ATTRIBUTES lpSecurityAttributes,
          out SafeRegistryHandle phkResult,
          out RegResult lpdwDisposition);

      /// <summary>
      /// cbData is the byte length of lpData, which callers take from the array's Length.
      /// </summary>
      [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      public static extern UInt32 RegSetValueEx(
          SafeRegistryHandle hKey,
          string lpValueName,
          Int32 Reserved,
          RegistryValueKind dwType,
          byte[] lpData,
          Int32 cbData);

      /// <summary>
      /// lpcbName is in characters, including room for the terminating null; the trailing zero
      /// pointers skip the class and last-write-time outputs.
      /// </summary>
      [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      public static extern int RegEnumKeyEx(
          SafeRegistryHandle hKey,
          int dwIndex,
          [Out] StringBuilder lpName,
          ref int lpcbName,
          IntPtr reserved,
          IntPtr lpClass,
          IntPtr lpcbClass,
          IntPtr lpftLastWriteTime);

      /// <summary>
      /// Only the subkey count is requested; every other output pointer is IntPtr.Zero.
      /// </summary>
      [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      public static extern int RegQueryInfoKey(
          SafeRegistryHandle hKey,
          StringBuilder lpClass,
          IntPtr lpcbClass,
          IntPtr lpReserved,
          out int lpcSubKeys,
          IntPtr lpcbMaxSubKeyLen,
          IntPtr lpcbMaxClassLen,
          IntPtr lpcValues,
          IntPtr lpcbMaxValueNameLen,
          IntPtr lpcbMaxValueLen,
          IntPtr lpcbSecurityDescriptor,
          IntPtr lpftLastWriteTime);

      /// <summary>
      /// Predefined root key handles; GetRegHiveFromString maps a RegistryKey's name onto one of
      /// these.
      /// </summary>
      public static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
      public static readonly UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
      public static readonly UIntPtr HKEY_CLASSES_ROOT = new UIntPtr(0x80000000u);
      public static readonly UIntPtr HKEY_USERS = new UIntPtr(0x80000003u);
      public static readonly UIntPtr HKEY_PERFORMANCE_DATA = new UIntPtr(0x80000004u);
      public static readonly UIntPtr HKEY_CURRENT_CONFIG = new UIntPtr(0x80000005u);
      public static readonly UIntPtr HKEY_DYN_DATA = new UIntPtr(0x80000006u);
    }

    /// <summary>
    /// Longest key name in characters; buffers are sized one larger for the terminating null.
    /// </summary>
    const int MaxKeyLength = 255;

    /// <summary>
    /// regHive must be a root key such as Registry.LocalMachine, because its name has to match a
    /// hive name in GetRegHiveFromString, and inKey is a path relative to it; returns whether the
    /// key opens in the 64-bit view.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand)]
    public static bool RegKey64Exists(this RegistryKey regHive, String inKey)
    {
      return RegKeyExists(GetRegHiveFromString(regHive.ToString()), inKey, NativeMethods.RegSAM.WOW64_64Key);
    }

    /// <summary>
    /// Same hive rule as RegKey64Exists; reads inPropertyName from inKey in the 64-bit view, or an
    /// empty string if the key cannot be opened.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand)]
    public static string GetRegKey64(this RegistryKey regHive, String inKey, String inPropertyName)
    {
      return GetRegKey(GetRegHiveFromString(regHive.ToString()), inKey, NativeMethods.RegSAM.WOW64_64Key, inPropertyName);
    }

    /// <summary>
    /// Unlike the 64-bit readers this takes the full key itself, splitting its name into hive and
    /// path and reading from the 32-bit view.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand)]
    public static string GetRegKey32(this RegistryKey inKey, String inPropertyName)
    {
      var inKeyString = inKey.ToString();
      var hive = inKeyString.Split('\\')[0];
      // For "HKEY_LOCAL_MACHINE\SOFTWARE\X" this gives "SOFTWARE\X"; a root key with no backslash
      // gives IndexOf -1, so keyPath becomes the whole name, same as hive.
      var keyPath = inKeyString.Substring(inKeyString.IndexOf('\\') + 1);

      return GetRegKey(GetRegHiveFromString(hive), keyPath, NativeMethods.RegSAM.WOW64_32Key, inPropertyName);
    }

    [PermissionSet(SecurityAction.LinkDemand)]
    public static List<string> GetSubKeys64(this RegistryKey inKey, string keyPath)
    {
      SafeRegistryHandle registryKeyResult = new SafeRegistryHandle();
      List<string> subKeyNames = new List<string>();
      // One buffer is reused for every index, since each RegEnumKeyEx call overwrites it.
      StringBuilder name = new StringBuilder(MaxKeyLength + 1);

      int numSubKeys = 0;

      // Guarantees a trailing backslash so each result is a full path: "SOFTWARE" and subkey "X"
      // give "SOFTWARE\X".
      keyPath = string.Format("{0}{1}", keyPath, keyPath.EndsWith("\\") ? string.Empty : "\\");

      try
      {
        // The subkey count is read only after the key opens; either failure leaves the returned
        // list empty.
        if (OpenRegKey(GetRegHiveFromString(inKey.ToString()), keyPath, ref registryKeyResult)
            && GetNumberOfSubkeys(registryKeyResult, ref numSubKeys))
        {
          for (int i = 0; i < numSubKeys; i++)
          {
            // An index whose name cannot be read is skipped, so the list can hold fewer than
            // numSubKeys entries.
            if (GetSubkeyName(registryKeyResult, i, name))
            {
              subKeyNames.Add(string.Format("{0}{1}", keyPath, name));
            }
          }
        }
      }
      finally
      {
        registryKeyResult.Close();
      }

      return subKeyNames;
    }

    private static bool GetSubkeyName(SafeRegistryHandle registryKeyResult, int i, StringBuilder name)
    {
      // Reset on every call because RegEnumKeyEx replaces nameLen with the length it wrote.
      int nameLen = MaxKeyLength + 1;

      var rc = NativeMethods.RegEnumKeyEx(
          registryKeyResult,
          i,
          name,
          ref nameLen,
          IntPtr.Zero,
          IntPtr.Zero,
          IntPtr.Zero,
          IntPtr.Zero);

      if (rc != 0)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Always opens with Read rights in the 64-bit view; GetSubKeys64 is its only caller.
    /// </summary>
    private static bool OpenRegKey(UIntPtr inHive, string keyPath, ref SafeRegistryHandle registryKeyResult)
    {
      if (NativeMethods.RegOpenKeyEx(inHive, keyPath, 0, (int)NativeMethods.RegSAM.Read | (int)NativeMethods.RegSAM.WOW64_64Key, out registryKeyResult) != 0)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Fills numSubKeys and returns true only when RegQueryInfoKey succeeds.
    /// </summary>
    private static bool GetNumberOfSubkeys(SafeRegistryHandle registryKeyResult, ref int numSubKeys)
    { 
      if (NativeMethods.RegQueryInfoKey(
        registryKeyResult,
        null,
        IntPtr.Zero,
        IntPtr.Zero,
        out numSubKeys,
        IntPtr.Zero,
        IntPtr.Zero,
        IntPtr.Zero,
        IntPtr.Zero,
        IntPtr.Zero,
        IntPtr.Zero,
        IntPtr.Zero) != 0)
      {
        return false;
      }

      return true;
    }

    [PermissionSet(SecurityAction.LinkDemand)]
    public static void CreateSubKey64(this RegistryKey regHive, String inKey)
    {
      CreateSubKey(GetRegHiveFromString(regHive.ToString()), inKey, NativeMethods.RegSAM.WOW64_64Key);
    }

    [PermissionSet(SecurityAction.LinkDemand)]
    public static void RegSetValue64(this RegistryKey regHive, String inKey, String valueName, object value)
    {
      RegSetValue(GetRegHiveFromString(regHive.ToString()), inKey, valueName, value, NativeMethods.RegSAM.WOW64_64Key);
    }

    /// <summary>
    /// Exact, case-sensitive match on the hive name; any other string, including a subkey path,
    /// gives UIntPtr.Zero.
    /// </summary>
    static UIntPtr GetRegHiveFromString(String inString)
    {
      if (inString == "HKEY_LOCAL_MACHINE")
      {
        return NativeMethods.HKEY_LOCAL_MACHINE;
      }
      if (inString == "HKEY_CURRENT_USER")
      {
        return NativeMethods.HKEY_CURRENT_USER;
      }
      if (inString == "HKEY_CLASSES_ROOT")
      {
        return NativeMethods.HKEY_CLASSES_ROOT;
      }
      if (inString == "HKEY_USERS")
      {
        return NativeMethods.HKEY_USERS;
      }
      if (inString == "HKEY_PERFORMANCE_DATA")
      {
        return NativeMethods.HKEY_PERFORMANCE_DATA;
      }
      if (inString == "HKEY_CURRENT_CONFIG")
      {
        return NativeMethods.HKEY_CURRENT_CONFIG;
      }
      if (inString == "HKEY_DYN_DATA")
      {
        return NativeMethods.HKEY_DYN_DATA;
      }
      return System.UIntPtr.Zero;
    }

    [PermissionSet(SecurityAction.LinkDemand)]
    private static bool RegKeyExists(UIntPtr inHive, string inKeyName, NativeMethods.RegSAM in32or64key)
    {
      SafeRegistryHandle hKey = new SafeRegistryHandle();

      try
      {
        // Only QueryValue rights are asked for; any open error, access denied included, reads as a
        // missing key.
        return NativeMethods.RegOpenKeyEx(inHive, inKeyName, 0, (int)NativeMethods.RegSAM.QueryValue | (int)in32or64key, out hKey) == 0;
      }
      finally
      {
        hKey.Close();
      }
    }

    [PermissionSet(SecurityAction.LinkDemand)]
    private static String GetRegKey(UIntPtr inHive, String inKeyName, NativeMethods.RegSAM in32or64key, String inPropertyName)
    {
      SafeRegistryHandle hKey = new SafeRegistryHandle();

      try
      {
        // A key that cannot be opened gives an empty string rather than an exception.
        if (NativeMethods.RegOpenKeyEx(inHive, inKeyName, 0, (int)NativeMethods.RegSAM.QueryValue | (int)in32or64key, out hKey) != 0)
        {
          return String.Empty;
        }

        RegistryValueKind regVal = RegistryValueKind.Unknown;
        // The size is in bytes while the builder's capacity is in characters.
        uint iSize = 1024;

        StringBuilder strBuilder = new StringBuilder(1024);
        NativeMethods.RegQueryValueEx(hKey, inPropertyName, System.IntPtr.Zero, ref regVal, strBuilder, ref iSize);

        return strBuilder.ToString();
      }
      finally
      {
        hKey.Close();
      }
    }

    [PermissionSet(SecurityAction.LinkDemand)]
    private static void CreateSubKey(UIntPtr inHive, String inKeyName, NativeMethods.RegSAM in32or64key)
    {
      SafeRegistryHandle hKey = new SafeRegistryHandle();
      try
      {
        //security attributes situation
        NativeMethods.SECURITY_ATTRIBUTES securityAttributes = new NativeMethods.SECURITY_ATTRIBUTES();
        // A null descriptor gives the key default security, and bInheritHandle 0 keeps the handle
        // from being inherited by child processes.
        securityAttributes.lpSecurityDescriptor = System.IntPtr.Zero;
        securityAttributes.bInheritHandle = 0;
        securityAttributes.nLength = Marshal.SizeOf(securityAttributes);

        NativeMethods.RegResult regResult;

        // Creates the key, or opens it if it already exists; the handle is closed in finally
        // straight after, since only the key's existence matters.
        NativeMethods.RegCreateKeyEx(inHive, inKeyName, 0, null, NativeMethods.RegOption.NonVolatile,
            NativeMethods.RegSAM.CreateSubKey | in32or64key, ref securityAttributes, out hKey, out regResult);
      }
      finally
      {
        hKey.Close();
      }
    }

    [PermissionSet(SecurityAction.LinkDemand)]
    private static void RegSetValue(UIntPtr inHive, String inKeyName, string valueName, object value, NativeMethods.RegSAM in32or64key)
    {
      SafeRegistryHandle hKey = new SafeRegistryHandle();
      try
      {
        // The key is opened, not created, so if it is missing the method returns without writing
        // anything.
        if (NativeMethods.RegOpenKeyEx(inHive, inKeyName, 0, (int)NativeMethods.RegSAM.SetValue | (int)in32or64key, out hKey) != 0)
        {
          return;
        }

        // Kind and bytes both come from the value's runtime type, so they always agree.
        RegistryValueKind registryValueKind = GetRegistryValueKind(value);
        byte[] data = ConvertValueToByteArary(value);

        NativeMethods.RegSetValueEx(
            hKey,
            valueName,
            0,
            registryValueKind,
            data,
            data.Length);
      }
      finally
      {
        hKey.Close();
      }
    }

    /// <summary>
    /// Types outside int, long, string, string[], byte[] and byte map to Unknown.
    /// </summary>
    private static RegistryValueKind GetRegistryValueKind(object value)
    {
      if (value is int)
      {
        return RegistryValueKind.DWord;
      }
      if (value is long)
      {
        return RegistryValueKind.QWord;
      }
      if (value is string)
      {
        return RegistryValueKind.String;
      }
      if (value is string[])
      {
        return RegistryValueKind.MultiString;
      }
      if (value is byte[] || value is byte)
      {
        return RegistryValueKind.Binary;
      }
      return RegistryValueKind.Unknown;
    }

    private static byte[] ConvertValueToByteArary(object value)
    {
      if (value is int)
      {
        // BitConverter gives the machine byte order, so the int 5 becomes the 4 bytes 05 00 00 00
        // on Windows.
        return BitConverter.GetBytes((int)value);
      }
      if (value is long)
      {
        return BitConverter.GetBytes((long)value);
      }
      if (value is string)
      {
        // UTF-16 with no terminating null, so "ab" becomes 4 bytes.
        return Encoding.Unicode.GetBytes((string)value);
      }
      if (value is string[])
      {
        var stringOSeparator = Encoding.Unicode.GetBytes("\0");
        var data = ((string[])value).Select(s => Encoding.Unicode.GetBytes(s)).ToArray();
        // Each string is followed by one null, for example {"ab","c"} gives 4+2 + 2+2 + 2 = 12
        // bytes. The list ends with one extra null, left as zero bytes by the allocation.
        var multiStringData = new byte[data.Sum(b => b.Length) + ((data.Length + 1) * stringOSeparator.Length)];
        // Each pass copies one string's bytes and then the 2-byte separator, moving
        // currentPosition past both.
        var currentPosition = 0;
        foreach (var bytes in data)
        {
          bytes.CopyTo(multiStringData, currentPosition);
          currentPosition += bytes.Length;
          stringOSeparator.CopyTo(multiStringData, currentPosition);
          currentPosition += stringOSeparator.Length;
        }
        return multiStringData;
      }
      if (value is byte[])
      {
        return (byte[])value;
      }
      if (value is byte)
      {
        return new byte[] { (byte)value };
      }
      // Unsupported types give an empty array, so the write is made with zero bytes.
      return new byte[] { };
    }

    #endregion
  }
}
