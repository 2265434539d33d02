/*
 * Wraps a native registry key handle so that releasing the wrapper closes the key with RegCloseKey
 * from advapi32. The base class treats zero and minus one as invalid handles, which are never
 * passed to ReleaseHandle.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace Dalrotia.OE.WinCore
{
    [SecurityCritical]
    public sealed class SafeRegistryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        internal const string ADVAPI32 = "advapi32.dll";

        internal const int ERROR_SUCCESS = 0;

        internal class NativeMethods
        {

            [DllImport(ADVAPI32, CharSet = CharSet.Auto, BestFitMapping = false)]
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            [SuppressUnmanagedCodeSecurity]
            internal static extern int RegCloseKey(IntPtr key);

        }

        [SecurityCritical]
        internal SafeRegistryHandle()
            : base(true)
        { }


        /// <summary>
        /// Adopts an existing handle; ownsHandle decides whether ReleaseHandle runs for it, so pass
        /// false when another owner will close the key.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        [SecurityCritical]
        public SafeRegistryHandle(IntPtr preexistingHandle, bool ownsHandle)
            : base(ownsHandle)
        {
            SetHandle(preexistingHandle);
        }

        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            // Release counts as successful only when RegCloseKey returns ERROR_SUCCESS, which is
            // zero.
            return NativeMethods.RegCloseKey(handle) == 0 /*ERROR_SUCCESS*/;
        }
    }
}
