// The WinVerifyTrust call AuthenticodeVerifier makes through the delegate it loads from wintrust.dll (a Windows host API).
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.GameBooster.Core.CommonUtils.FileAuthentication
{
    internal static class WinVerifyTrustNativeMethods
    {
        /// <summary>
        /// The generic Authenticode verification action passed to WinVerifyTrust.
        /// </summary>
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct FileInfo { public uint Size; public string FilePath; public IntPtr File, KnownSubject; }

        [StructLayout(LayoutKind.Sequential)]
        private struct TrustData
        {
            public uint Size;
            public IntPtr PolicyCallbackData, SipClientData;
            public uint UiChoice, RevocationChecks, UnionChoice;
            public IntPtr File;
            public uint StateAction;
            public IntPtr StateData, UrlReference;
            public uint ProvFlags, UiContext;
        }

        public static uint WinVerifyTrust(string file, WinVerifyTrustDelegate winVerifyTrust, out int lastWin32Error, bool preventOnlineCheck)
        {
            // The structures live in unmanaged memory because the trust data holds a raw pointer
            // to the file info.
            var filePtr = Marshal.AllocHGlobal(Marshal.SizeOf<FileInfo>());
            var dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf<TrustData>());
            var guidPtr = Marshal.AllocHGlobal(Marshal.SizeOf<Guid>());
            try
            {
                Marshal.StructureToPtr(new FileInfo { Size = (uint)Marshal.SizeOf<FileInfo>(), FilePath = file }, filePtr, false);
                // WTD_UI_NONE, WTD_CHOICE_FILE, WTD_CACHE_ONLY_URL_RETRIEVAL
                Marshal.StructureToPtr(new TrustData { Size = (uint)Marshal.SizeOf<TrustData>(), UiChoice = 2, UnionChoice = 1, File = filePtr, ProvFlags = preventOnlineCheck ? 0x1000u : 0 }, dataPtr, false);
                Marshal.StructureToPtr(GenericVerifyV2, guidPtr, false);
                // The raw result is returned unchanged, and 0 means the file is trusted.
                var result = winVerifyTrust(new IntPtr(-1), guidPtr, dataPtr);
                // Read at once, before any other interop call can overwrite the thread's last
                // error.
                lastWin32Error = Marshal.GetLastWin32Error();
                return result;
            }
            finally
            {
                // Frees the unmanaged copy of FilePath made by StructureToPtr; TrustData holds
                // only numbers and pointers, so plain FreeHGlobal is enough for it.
                Marshal.DestroyStructure<FileInfo>(filePtr);
                Marshal.FreeHGlobal(filePtr);
                Marshal.FreeHGlobal(dataPtr);
                Marshal.FreeHGlobal(guidPtr);
            }
        }
    }
}
