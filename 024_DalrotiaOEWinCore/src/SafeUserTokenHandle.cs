#define CODE_ANALYSIS

namespace Dalrotia.OE.WinCore
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Owns a user token handle and closes it when released; zero and minus one count as invalid
    /// and are never closed.
    /// </summary>
    [SuppressUnmanagedCodeSecurity,
     HostProtection(SecurityAction.LinkDemand, MayLeakOnAbort = true)]
    public sealed class SafeUserTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of this handle with IntPtr.Zero.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public SafeUserTokenHandle()
            : base(true)
        { }

        /// <summary>
        /// Creates a new instance of this handle with an existing
        /// IntPtr value.
        /// </summary>
        /// <param name="existingHandle">
        /// A value of IntPtr to use for the new handle.
        /// </param>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public SafeUserTokenHandle(System.IntPtr existingHandle)
            : base(true)
        {
            // The handle is owned from here on and closed with this object, so the caller must not
            // close it too.
            this.SetHandle(existingHandle);
        }
        #endregion

        #region ReleaseHandle

        protected override bool ReleaseHandle()
        {
            // Runs at most once per valid handle; returning false signals a failed release.
            return NativeMethods.CloseHandle(this.handle);
        }

        private static class NativeMethods
        {

            /// <summary>
            /// The contract lets CloseHandle run inside the constrained region the runtime uses for
            /// handle release.
            /// </summary>
            [DllImport("Kernel32.dll", ExactSpelling = true, SetLastError = true), ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            public static extern bool CloseHandle(IntPtr handle);
        }

        #endregion ReleaseHandle
    }
}
