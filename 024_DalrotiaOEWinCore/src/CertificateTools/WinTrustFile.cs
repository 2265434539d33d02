// The one WinVerifyTrust call for a file that the Authenticode verifiers of the OE service host
// (061) and the OE Ui (106) make (wintrust.dll is a Windows host API; elsewhere the call throws DllNotFoundException and
// the file counts as not verified).
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.OE.WinCore.CertificateTools
{
    public static class WinTrustFile
    {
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

        /// <summary>Checks the file's signature with the generic Authenticode policy through the given WinVerifyTrust.</summary>
        public static uint Verify(string file, bool preventOnlineCheck, Func<IntPtr, IntPtr, IntPtr, uint> winVerifyTrust, out int lastWin32Error)
        {
            var filePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FileInfo)));
            var dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TrustData)));
            var guidPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
            try
            {
                Marshal.StructureToPtr(new FileInfo { Size = (uint)Marshal.SizeOf(typeof(FileInfo)), FilePath = file }, filePtr, false);
                // WTD_UI_NONE, WTD_CHOICE_FILE; WTD_CACHE_ONLY_URL_RETRIEVAL when online checks are not wanted.
                Marshal.StructureToPtr(new TrustData { Size = (uint)Marshal.SizeOf(typeof(TrustData)), UiChoice = 2, UnionChoice = 1, File = filePtr, ProvFlags = preventOnlineCheck ? 0x1000u : 0 }, dataPtr, false);
                Marshal.StructureToPtr(GenericVerifyV2, guidPtr, false);
                var result = winVerifyTrust(new IntPtr(-1), guidPtr, dataPtr);
                lastWin32Error = Marshal.GetLastWin32Error();
                return result;
            }
            finally
            {
                Marshal.DestroyStructure(filePtr, typeof(FileInfo));
                Marshal.FreeHGlobal(filePtr);
                Marshal.FreeHGlobal(dataPtr);
                Marshal.FreeHGlobal(guidPtr);
            }
        }
    }
}
