/*
 * Declares the managed side of a native browser-privacy interface: license and update classes
 * bound to application id 3, integer category and content codes, a tightly packed scan-item
 * record, and two stdcall entry points in the native library. A scan call takes a category and
 * hands each found item to a callback. A clean call passes items by reference to one callback and
 * reports each outcome, with a success flag, through a second. Strings cross the boundary as
 * wide-character pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.Optimizer.Common.Native
{
    public class PrivacyPalLicense : UnknownProductLicense
    {
        /// <summary>
        /// Application is set before Load() is called, so the load runs with id 3 already in place;
        /// the update class sets the same id but never calls Load.
        /// </summary>
        public PrivacyPalLicense() { Application = 3; Load(); }
    }

    public class PrivacyPalUpdate : UnknownProductUpdate { public PrivacyPalUpdate() { Application = 3; } }

    public static class ApiPrivacy
    {
        /// <summary>
        /// Category codes are the first argument of BrowserPrivacyV1Scan.
        /// </summary>
        public const int CategoryCookies = 1;
        public const int CategoryHistory = 2;
        public const int CategoryCacheTemp = 3;
        public const int CategoryInput = 4;
        public const int CategorySession = 5;
        /// <summary>
        /// Content codes have the same values as the Content enum, so either one, cast to uint, can
        /// be compared with a scan item's Content field.
        /// </summary>
        public const int ContentFile = 1;
        public const int ContentRegistry = 2;
        public const int ContentDatabase = 3;
        public const int ContentUrlCache = 4;

        // The content kinds by name, as the digital-traces tool (049) uses them; values as the constants above.
        public enum Content : uint { File = 1, Registry = 2, Database = 3, UrlCache = 4 }
        /// <summary>
        /// The values 1 to 4 here are numerically the same as the Content codes, so a bare number
        /// does not show which set it came from.
        /// </summary>
        public static class CommonV1BrowserContent { public const int Cache = 1, Storage = 2, Session = 3, UrlCache = 4; }

        /// <summary>
        /// Pack = 1 leaves no padding between fields, so field order and types must match the
        /// native record exactly. Moving, adding or retyping a field shifts every later offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BrowserPrivacyV1ScanItem
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Browser;
            public uint Content; // uint: the digital-traces tool switches on it with (uint) ApiPrivacy.Content labels; same size
            /// <summary>
            /// In a struct, bool marshals by default as a 4-byte Win32 BOOL, not as a single byte.
            /// </summary>
            public bool Checked;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string FileName;
            public uint FileAttributes;
            public Int64 FileSize;
            public Int64 FileCreated;
            public Int64 FileModified;
            public Int64 FileAccessed;
            public bool FileKeepNotExisting;
            public int RegistryRoot;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string RegistryPath;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string RegistryKey;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string RegistryValue;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string RegistryItem;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string RegistryReplace;
            public bool RegistryIsValue;
            public bool RegistryIsKey;
            public bool RegistryIsPartValue;
            public bool RegistryIsMultiString;
            public bool RegistryIsNeedReplace;
            public bool RegistryIsWow64;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string DatabaseName;
            public Int64 DatabaseSize;
            public uint DatabaseFormat;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string DatabaseQuery;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string DatabaseValue;
            public bool DatabaseTreatAsFile;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UrlCacheName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UrlCacheSourceUrl;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UrlCacheLocalFileName;
            public uint UrlCacheEntryType;
            public uint UrlCacheUseCount;
            public uint UrlCacheHitRate;
            public Int64 UrlCacheSize;
            public Int64 UrlCacheLastModified;
            public Int64 UrlCacheExpiration;
            public Int64 UrlCacheLastAccessed;
            public Int64 UrlCacheLastSynced;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UrlCacheHeaderInfo;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UrlCacheFileExt;
        }

        /// <summary>
        /// The clean callback takes the item by ref, so changes made in managed code are marshaled
        /// back to the native side. The result callback gets a copy of the item plus the outcome.
        /// </summary>
        public delegate bool BrowserPrivacyV1CleanCallback(ref BrowserPrivacyV1ScanItem item);
        public delegate void BrowserPrivacyV1ResultCallback(BrowserPrivacyV1ScanItem item, bool result);
        public delegate bool BrowserPrivacyV1ScanCallback(BrowserPrivacyV1ScanItem item);

        #region privacy pal

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the native error code after a false
        /// return.
        /// </summary>
        [DllImport("Dalrotia.Optimizer.Common.Native.Library.dll", EntryPoint = "BrowserPrivacyV1Scan", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BrowserPrivacyV1Scan(int category, BrowserPrivacyV1ScanCallback scanCallback);
        [DllImport("Dalrotia.Optimizer.Common.Native.Library.dll", EntryPoint = "BrowserPrivacyV1Clean", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BrowserPrivacyV1Clean(BrowserPrivacyV1CleanCallback cleanCallback, BrowserPrivacyV1ResultCallback resultCallback);

        #endregion
    }
}
