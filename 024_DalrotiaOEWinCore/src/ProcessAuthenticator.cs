/*
 * Checks a process or a file through functions of a native library. If verifySignature was false
 * at construction, both checks return true without calling it.
 */
namespace Dalrotia.OE.WinCore
{
    using System.Runtime.InteropServices;
    using Dalrotia.OE.WinCore.Interface;
    public class ProcessAuthenticator : IProcessAuthenticator
    {
        private readonly bool verifySignature;

        public ProcessAuthenticator(bool verifySignature)
        {
            this.verifySignature = verifySignature;
        }

        public bool VerifyProcessByHandle(int processId, nint handle)
        {
            // With verification off every process passes; the native call is made only when
            // verifySignature is true.
            if (!verifySignature)
            {
                return true;
            }
            return NativeMethods.VerifyProcessByHandle(processId, handle);
        }

        public bool VerifyFileSignature(string filePath)
        {
            if (!verifySignature)
            {
                return true;
            }
            return NativeMethods.VerifyFileSignature(filePath);
        }

        internal static class NativeMethods
        {
            /// <summary>
            /// U1 marshals the native return as a one-byte bool. SetLastError keeps the native
            /// error code readable through Marshal.GetLastWin32Error after a call.
            /// </summary>
            [DllImport("Dalrotia.OE.NativeCore.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.U1)]
            public static extern bool VerifyProcessByHandle(int processId, nint handle);

            [DllImport("Dalrotia.OE.NativeCore.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.U1)]
            public static extern bool VerifyFileSignature(string filePath);
        }
    }
}
