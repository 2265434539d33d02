// Added: the Authenticode check that VerifySignature.CheckFileNotModified calls (wintrust.dll, a Windows host API).
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.Optimizer.Common.Tools.FileAuthentication
{
    internal static class WinVerifyTrustNativeMethods
    {
        /// <summary>
        /// The policy GUID passed to WinVerifyTrust as the action to perform.
        /// </summary>
        private static readonly Guid ActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// The field order and layout must match the native file-info structure. cbStruct carries
        /// its marshalled size so the API can tell which layout it was given.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// The native side reads this structure by offset, so the fields must stay in this order.
        /// Every field not set below stays zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
        }

        /// <summary>
        /// Private overload on the real export. LPStruct passes the Guid as a pointer to its 16
        /// bytes.
        /// </summary>
        [DllImport("wintrust.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid action, ref WinTrustData data);

        /// <summary>Returns 0 when the file's Authenticode signature is valid; errorCode gets the last Win32 error.</summary>
        public static int WinVerifyTrust(string file, ref int errorCode)
        {
            // hFile is left zero, so the API opens the file itself from pcwszFilePath.
            var fileInfo = new WinTrustFileInfo { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = file };
            // WinTrustData refers to the file info only through a pointer, so the structure is
            // copied into unmanaged memory.
            var pFile = Marshal.AllocHGlobal(Marshal.SizeOf(fileInfo));
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                // WTD_UI_NONE, WTD_REVOKE_NONE, WTD_CHOICE_FILE
                var data = new WinTrustData { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData)), dwUIChoice = 2, dwUnionChoice = 1, pFile = pFile };
                // No window handle is passed. dwStateAction is zero, so no state handle is left
                // open afterwards.
                var result = WinVerifyTrust(IntPtr.Zero, ActionGenericVerifyV2, ref data);
                // Read straight after the call, before any other call can overwrite the last
                // error.
                errorCode = Marshal.GetLastWin32Error();
                return result;
            }
            finally
            {
                // The block is freed in finally, so it is released even if the call throws.
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}
