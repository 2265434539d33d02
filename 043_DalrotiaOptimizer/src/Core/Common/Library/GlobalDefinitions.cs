/*
 * Holds product-name constants and declares two kernel32 imports that turn off and then restore
 * WOW64 file-system redirection for the calling thread.
 */
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Core.Common.Library {
    public static partial class GlobalDefinitions {
        public const string ProductName = "Optimizer";
        public const string LegacyProductName = "Optimizer";
    }

    public static class Wow64 {
        /// <summary>
        /// The pointer filled in by the disable call must be handed to the revert call to restore
        /// redirection.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref System.IntPtr ptr);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(System.IntPtr ptr);
    }
}
