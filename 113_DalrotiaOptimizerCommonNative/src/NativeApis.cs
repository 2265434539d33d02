// P/Invoke declarations into the product's native library (a Windows host part), written from their callers.
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.Optimizer.Common.Native
{
    /// <summary>
    /// Every import here uses StdCall and the library named by Lib.Name. Where SetLastError is
    /// true, a caller can read the native error with Marshal.GetLastWin32Error right after a false
    /// result, before any other native call overwrites it.
    /// </summary>
    public static class ApiCommon
    {
        /// <summary>
        /// Callers pass these as the application argument. Because they are const, their values are
        /// copied into calling assemblies at compile time, so changing one requires rebuilding
        /// those callers.
        /// </summary>
        public static class CommonApplication { public const uint Speedup = 1, PrivacyPal = 3, OptimizerCleaner = 4; }

        [DllImport(Lib.Name, EntryPoint = "CommonV1SetApplication", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CommonV1SetApplication(uint application);
    }

    public static class ApiSession
    {
        /// <summary>
        /// The product string is marshaled as UTF-16 and stays valid only for the duration of the
        /// call; native code that keeps it must copy it.
        /// </summary>
        [DllImport(Lib.Name, EntryPoint = "SessionV1Load", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SessionV1Load(string product, int sessionId);
    }

    public static class ApiMixpanel
    {
        /// <summary>
        /// The application parameter is an int here, while CommonV1SetApplication takes a uint, so
        /// passing a CommonApplication constant needs an explicit cast.
        /// </summary>
        [DllImport(Lib.Name, EntryPoint = "MixpanelV1NewEvent", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MixpanelV1NewEvent(int application, string name, string properties);
        [DllImport(Lib.Name, EntryPoint = "MixpanelV1FlushEvents", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MixpanelV1FlushEvents();
        [DllImport(Lib.Name, EntryPoint = "MixpanelV1Heartbeat", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MixpanelV1Heartbeat(int application);
    }

    public static class ApiPowerScheme
    {
        /// <summary>
        /// A string return marshaled as LPWStr is copied into a managed string, and the native
        /// buffer is then freed with CoTaskMemFree. The library must therefore allocate it with
        /// CoTaskMemAlloc. A null pointer comes back as null. GetAll follows the same ownership
        /// rule.
        /// </summary>
        [DllImport(Lib.Name, EntryPoint = "PowerSchemeV1GetActive", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static extern string PowerSchemeV1GetActive();
        [DllImport(Lib.Name, EntryPoint = "PowerSchemeV1GetAll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static extern string PowerSchemeV1GetAll();
        [DllImport(Lib.Name, EntryPoint = "PowerSchemeV1SetActive", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PowerSchemeV1SetActive(string scheme);
        [DllImport(Lib.Name, EntryPoint = "PowerSchemeV1Delete", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PowerSchemeV1Delete(string scheme);
        [DllImport(Lib.Name, EntryPoint = "PowerSchemeV1Restore", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PowerSchemeV1Restore(string backupFile);
    }

    public static class ApiRestorePoint
    {
        /// <summary>
        /// These return an int status, not a BOOL. Finish takes no argument, so it can only
        /// complete state left by a preceding Start; the two calls form a pair in that order.
        /// </summary>
        [DllImport(Lib.Name, EntryPoint = "RestorePointV1CreateStart", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int RestorePointV1CreateStart(string name);
        [DllImport(Lib.Name, EntryPoint = "RestorePointV1CreateFinish", CallingConvention = CallingConvention.StdCall)]
        public static extern int RestorePointV1CreateFinish();
    }

    /// <summary>The definition-file (.sdf) loader: Load decodes a file's section, Expand fills in a session's environment.</summary>
    public static class ApiSdfLoader
    {
        /// <summary>
        /// A bool return without MarshalAs still marshals as the default 4-byte Win32 BOOL. The
        /// content parameter comes back as a raw native pointer, so the marshaler neither copies
        /// nor frees what it points to.
        /// </summary>
        [DllImport(Lib.Name, EntryPoint = "SdfLoaderV1Load", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool SdfLoaderV1Load(string filename, string section, out IntPtr content);
        [DllImport(Lib.Name, EntryPoint = "SdfLoaderV1Unload", CallingConvention = CallingConvention.StdCall)]
        public static extern void SdfLoaderV1Unload();
        /// <summary>
        /// Takes the pointer produced by SdfLoaderV1Load and returns a second native pointer
        /// through the expanded parameter, for the given session number.
        /// </summary>
        [DllImport(Lib.Name, EntryPoint = "SdfLoaderV1Expand", CallingConvention = CallingConvention.StdCall)]
        public static extern bool SdfLoaderV1Expand(IntPtr content, out IntPtr expanded, int session);
    }

    public static class ApiDeviceOptimization
    {
        /// <summary>
        /// Declared as uint so its values match the width of the uint Content fields in the scan
        /// items.
        /// </summary>
        public enum PrivacyV1Content : uint { File = 0, Registry = 1, Database = 2 }

        /// <summary>
        /// Sequential layout with CharSet.Unicode lays the fields out in declaration order, each
        /// string as a pointer to UTF-16 text and each bool as a 4-byte BOOL. The field order and
        /// types must match the native structure exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct JunkFileV1ScanItem
        {
            public uint Content;
            public string RuleCategory;
            public string RuleSubcategory;
            public bool Checked;
            public string Warning;
            public string FilePath;
            public string FileName;
            public long Size;
            public uint Attributes;
            public long ModifiedTime;
        }

        /// <summary>
        /// The first ten fields repeat JunkFileV1ScanItem's fields in the same order and with the
        /// same types; the remaining six follow them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PrivacyV1ScanItem
        {
            public uint Content;
            public string RuleCategory;
            public string RuleSubcategory;
            public bool Checked;
            public string Warning;
            public string FilePath;
            public string FileName;
            public long Size;
            public uint Attributes;
            public long ModifiedTime;
            public string Key;
            public string Item;
            public string Query;
            public uint Format;
            public string Value;
            public uint Flags;
        }

        /// <summary>
        /// Shares only its first five fields with the other two items, followed by Key and Item.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct RegistryV1ScanItem
        {
            public uint Content;
            public string RuleCategory;
            public string RuleSubcategory;
            public bool Checked;
            public string Warning;
            public string Key;
            public string Item;
        }

        /// <summary>
        /// A delegate passed to native code becomes a function pointer. The caller must keep the
        /// delegate referenced for as long as the library may call it; otherwise the garbage
        /// collector can reclaim it and a later callback faults.
        /// </summary>
        public delegate void RegistryV1ScanCallback(RegistryV1ScanItem item);
        /// <summary>
        /// The Clean callbacks receive the item by reference, so they can write into the native
        /// item, and they return a bool to the library. The Result callbacks receive an item
        /// together with its bool outcome.
        /// </summary>
        public delegate bool RegistryV1CleanCallback(ref RegistryV1ScanItem item);
        public delegate void RegistryV1ResultCallback(RegistryV1ScanItem item, bool result);
        public delegate void JunkFileV1ScanCallback(JunkFileV1ScanItem item);
        public delegate bool JunkFileV1CleanCallback(ref JunkFileV1ScanItem item);
        public delegate void JunkFileV1ResultCallback(JunkFileV1ScanItem item, bool result);
        public delegate void PrivacyV1ScanCallback(PrivacyV1ScanItem item);
        public delegate bool PrivacyV1CleanCallback(ref PrivacyV1ScanItem item);
        public delegate void PrivacyV1ResultCallback(PrivacyV1ScanItem item, bool result);

        /// <summary>
        /// Each Scan takes the item callback and a session id and returns an int. The matching
        /// CancelScan takes no argument, so it can only act on a scan the library is already
        /// tracking.
        /// </summary>
        [DllImport(Lib.Name, EntryPoint = "JunkFilesV1Scan", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int JunkFilesV1Scan(JunkFileV1ScanCallback callback, int sessionId);
        [DllImport(Lib.Name, EntryPoint = "JunkFilesV1CancelScan", CallingConvention = CallingConvention.StdCall)]
        public static extern void JunkFilesV1CancelScan();
        [DllImport(Lib.Name, EntryPoint = "JunkFilesV1Clean", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int JunkFilesV1Clean(JunkFileV1CleanCallback cleanCallback, JunkFileV1ResultCallback resultCallback);
        [DllImport(Lib.Name, EntryPoint = "PrivacyV1Scan", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int PrivacyV1Scan(PrivacyV1ScanCallback callback, int sessionId);
        [DllImport(Lib.Name, EntryPoint = "PrivacyV1CancelScan", CallingConvention = CallingConvention.StdCall)]
        public static extern void PrivacyV1CancelScan();
        [DllImport(Lib.Name, EntryPoint = "PrivacyV1Clean", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int PrivacyV1Clean(PrivacyV1CleanCallback cleanCallback, PrivacyV1ResultCallback resultCallback);
        // SystemSpeedup's privacy backend (095) hands the next item by copying it into the native buffer.
        public delegate bool PrivacyV1CleanBufferCallback(IntPtr item);
        /// <summary>
        /// This uses the same native entry point as the overload above. C# selects between the two
        /// by the delegate type passed in, and with this one the callback receives the raw item
        /// pointer instead of a ref struct built by the marshaler.
        /// </summary>
        [DllImport(Lib.Name, EntryPoint = "PrivacyV1Clean", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int PrivacyV1Clean(PrivacyV1CleanBufferCallback cleanCallback, PrivacyV1ResultCallback resultCallback);
        [DllImport(Lib.Name, EntryPoint = "RegistryV1Scan", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int RegistryV1Scan(RegistryV1ScanCallback callback, int sessionId);
        [DllImport(Lib.Name, EntryPoint = "RegistryV1CancelScan", CallingConvention = CallingConvention.StdCall)]
        public static extern void RegistryV1CancelScan();
        [DllImport(Lib.Name, EntryPoint = "RegistryV1Clean", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int RegistryV1Clean(RegistryV1CleanCallback cleanCallback, RegistryV1ResultCallback resultCallback);
    }

    /// <summary>
    /// A BStr return is copied into a managed string and the native BSTR is freed with
    /// SysFreeString. The library must therefore allocate the result as a BSTR.
    /// </summary>
    public static class ApiCookiesList
    {
        /// <summary>The cookies of an application's list ("a,b,..."), for the user of the session.</summary>
        [DllImport(Lib.Name, EntryPoint = "CookiesListV1Get", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string CookiesListV1Get(uint application, int sessionId);
    }

    /// <summary>Licence record of a product in the native library: the stand-in always refuses (no paid licence).</summary>
    public class UnknownProductLicense
    {
        public int Application { get; set; }
        /// <summary>
        /// Only Load changes IsValid, and before Load runs the property holds its default of false.
        /// </summary>
        public bool IsValid { get; private set; }
        public bool Load() { IsValid = false; return IsValid; }
    }

    public class UnknownProductUpdate
    {
        public int Application { get; set; }
    }

    /// <summary>
    /// Because the name is a bare file name, the loader finds the library through the normal DLL
    /// search order, which starts at the application's directory.
    /// </summary>
    internal static class Lib { public const string Name = "Dalrotia.Optimizer.Common.Native.Library.dll"; }
}
