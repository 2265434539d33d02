/*
 * Declares the Win32 entry points and structures the program reaches through P/Invoke. The
 * kernel32 functions switch file system redirection off and back on and read the native processor
 * architecture. The crypt32 functions open a signed file as a message and read its parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace CheckWindows10Drivers
{
    class NativeMethods
    {

        #region Wow64 file system redirection
        //
        //Force to disable Filesystem Redirector for x64 system
        //
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);
        /// <summary>
        /// Takes the value that Wow64DisableWow64FsRedirection wrote into its ref argument, so the
        /// two must be called as a pair in that order.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
        #endregion

        #region SystemInfo
        [DllImport("kernel32.dll")]
        internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// Lists only the two values the program tests for; any other architecture code still fits
        /// in the ushort but matches neither name.
        /// </summary>
        internal enum ProcessorArchiterctur : ushort
        {
            AMD64 = 9,
            IA646 = 10
        }

        /// <summary>
        /// GetNativeSystemInfo fills this by reference, so the fields follow the native layout in
        /// order and width; reordering or resizing one would shift every later value.
        /// </summary>
        internal struct SYSTEM_INFO
        {
            public ProcessorArchiterctur processorArchitecture;
            /// <summary>
            /// Holds the 16-bit gap after the architecture so that pageSize lands at the right
            /// offset.
            /// </summary>
            private ushort reserved;
            public uint pageSize;
            public IntPtr minimumApplicationAddress;
            public IntPtr maximumApplicationAddress;
            public IntPtr activeProcessorMask;
            public uint numberOfProcessors;
            public uint processorType;
            public uint allocationGranularity;
            public ushort processorLevel;
            public ushort processorRevision;
        }
        #endregion

        #region Crypt32
        /// <summary>
        /// Passed as the first argument of CryptQueryObject so that pvObject is read as a file
        /// path.
        /// </summary>
        internal const int CERT_QUERY_OBJECT_FILE = 1;

        /// <summary>
        /// pvObject is marshalled as a wide string by its own attribute, whatever CharSet.Auto
        /// would choose.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool CryptQueryObject(
            Int32 dwObjectType,
            [MarshalAs(UnmanagedType.LPWStr)] string pvObject,
            int dwExpectedContentTypeFlags,
            int dwExpectedFormatTypeFlags,
            int dwFlags,
            ref Int32 pdwMsgAndCertEncodingType,
            ref Int32 pdwContentType,
            ref Int32 pdwFormatType,
            ref IntPtr phCertStore,
            ref IntPtr phMsg,
            ref IntPtr ppvContext
            );

        /// <summary>
        /// Called once with a null pvData to learn the size through pcbData, then again with a
        /// buffer of that size.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool CryptMsgGetParam(
            IntPtr hCryptMsg,
            Int32 dwParamType,
            Int32 dwIndex,
            byte[] pvData,
            ref Int32 pcbData);

        [DllImport("crypt32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool CryptMsgClose(IntPtr hCryptMsg);

        [DllImport("crypt32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool CertCloseStore(IntPtr hCertStore, int dwFlags);
        #endregion
    }
}
