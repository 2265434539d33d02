/*
 * Exposes three parameterless native functions as static methods; each passes straight through to
 * its P/Invoke import in NativeMethods, so callers get no return value and no status back.
 */
using System.Runtime.InteropServices;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Thin wrappers over exports of Dalrotia.OE.NativeCore.dll. If the DLL or an export cannot be
    /// found, the first call throws DllNotFoundException or EntryPointNotFoundException.
    /// </summary>
    public class NativeCore
    {
        public static void SetOwnInvalidParameterHandler()
        {
            NativeMethods.SetOwnInvalidParameterHandler();
        }

        public static void ResetInvalidParameterHandler()
        {
            NativeMethods.ResetInvalidParameterHandler();
        }
        
        /// <summary>
        /// The public name differs in case from the export; the extern's own name is what gets
        /// looked up in the DLL, so it must keep the export's exact spelling.
        /// </summary>
        public static void ScheduleOeInstallBackupTask()
        {
            NativeMethods.ScheduleOEInstallBackupTask();
        }

        internal static class NativeMethods
        {
            /// <summary>
            /// SetLastError only saves the native error for Marshal.GetLastWin32Error, which has to
            /// be read straight after the call.
            /// </summary>
            [DllImport("Dalrotia.OE.NativeCore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
            public static extern void SetOwnInvalidParameterHandler();

            [DllImport("Dalrotia.OE.NativeCore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
            public static extern void ResetInvalidParameterHandler();

            [DllImport("Dalrotia.OE.NativeCore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
            public static extern void ScheduleOEInstallBackupTask();
        }
    }
}
