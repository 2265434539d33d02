/*
 * Wraps two parameterless native entry points that protect and unprotect the current process,
 * called through P/Invoke with the cdecl convention. Each public method catches failures from its
 * call and only logs them, so callers get no exception from either method.
 */
using System;
using System.Runtime.InteropServices;

using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.WinCore
{
    public class ProcessProtector : IProcessProtector
    {
        /// <summary>
        /// Lazy defers creating the logger until a failure is first logged, so calls that succeed
        /// create no logger.
        /// </summary>
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        internal class NativeMethods
        {
            public const uint Success = 0;

            /// <summary>
            /// The native library is loaded at first call, so a missing DLL surfaces as
            /// DllNotFoundException inside the try blocks below.
            /// </summary>
            [DllImport("Dalrotia.OE.NativeCore.dll", EntryPoint = "ProtectCurrentProcess", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern void ProtectCurrentProcess();

            [DllImport("Dalrotia.OE.NativeCore.dll", EntryPoint = "UnprotectCurrentProcess", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern void UnprotectCurrentProcess();
        }

        public void ProtectCurrentProcess()
        {
            try
            {
                NativeMethods.ProtectCurrentProcess();
            }
            catch (DllNotFoundException e)
            {
                // A missing native library is logged only as a warning, and protection is skipped.
                this.logger.Value.Warn("An DllNotFoundException occured in NativeMethods.ProtectCurrentProcess: '{0}'", e.ToString());
            }
            catch (Exception ex)
            {
                // Any other failure is logged as an error and then swallowed.
                this.logger.Value.Error(ex, "An Exception occured in NativeMethods.ProtectCurrentProcess.");
            }
        }

        public void UnprotectCurrentProcess()
        {
            try
            {
                NativeMethods.UnprotectCurrentProcess();
            }
            catch (DllNotFoundException e)
            {
                this.logger.Value.Warn("An DllNotFoundException occured in NativeMethods.ProtectCurrentProcess: '{0}'", e.ToString());
            }
            catch (Exception ex)
            {
                this.logger.Value.Error(ex, "An Exception occured in NativeMethods.UnprotectCurrentProcess.");
            }
        }
    }
}
