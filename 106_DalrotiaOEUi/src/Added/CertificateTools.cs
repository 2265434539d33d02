// Written for the build: the error codes, interface, delegate and WinVerifyTrust call that this part's Authenticode
// verifier uses and the first commit lacks. wintrust.dll is a Windows host API: elsewhere the verifier finds no
// WinVerifyTrust and reports ErrorCannotLoadWinTrust, as its code says.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Dalrotia.OE.Ui.CertificateTools
{
    internal enum AuthenticodeError
    {
        Success,
        ErrorCannotReadExecutablePath,
        ErrorCannotLoadWinTrust,
        ErrorNotValidSignature,
        ErrorEmptySignature,
        ErrorUnknownSignature
    }

    internal interface IAuthenticodeVerifier
    {
        AuthenticodeVerificationResult VerifySignature(string file, IEnumerable<string> validCommonNames);

        AuthenticodeVerificationResult VerifySignature(Process process, IEnumerable<string> validCommonNames);
    }

    internal delegate uint WinVerifyTrustDelegate(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

    internal static class WinVerifyTrustNativeMethods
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

        /// <summary>WTD_UI_NONE, WTD_CHOICE_FILE; WTD_CACHE_ONLY_URL_RETRIEVAL when no online check is wanted.</summary>
        public static uint WinVerifyTrust(string file, WinVerifyTrustDelegate winVerifyTrust, out int lastWin32Error, bool preventOnlineCheck)
        {
            var filePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FileInfo)));
            var dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TrustData)));
            var guidPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
            try
            {
                Marshal.StructureToPtr(new FileInfo { Size = (uint)Marshal.SizeOf(typeof(FileInfo)), FilePath = file }, filePtr, false);
                Marshal.StructureToPtr(new TrustData { Size = (uint)Marshal.SizeOf(typeof(TrustData)), UiChoice = 2, UnionChoice = 1, File = filePtr, ProvFlags = preventOnlineCheck ? 0x1000u : 0 }, dataPtr, false);
                Marshal.StructureToPtr(GenericVerifyV2, guidPtr, false);
                uint result = winVerifyTrust(new IntPtr(-1), guidPtr, dataPtr);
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
