using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry.Native
{
    public sealed class SafeRegistryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// A predefined hive value is wrapped without ownership, so disposing this handle never
        /// calls RegCloseKey on the hive.
        /// </summary>
        public SafeRegistryHandle(RegistryHive hive) : this(new System.IntPtr((int) hive), false)
        {
        }

        /// <summary>
        /// Used by interop marshalling for keys returned from native calls; these handles are owned
        /// and closed on release.
        /// </summary>
        internal SafeRegistryHandle() : base(true)
        {
        }

        private SafeRegistryHandle(System.IntPtr preexistingHandle, bool ownsHandle) : base(ownsHandle)
        {
            SetHandle(preexistingHandle);
        }

        protected override bool ReleaseHandle()
        {
            // RegCloseKey returns zero on success; any other code reports the release as failed.
            return NativeMethods.RegCloseKey(handle) == 0;
        }

        private static class NativeMethods
        {
            private const string Advapi32Dll = "advapi32.dll";

            [DllImport(Advapi32Dll)]
            public static extern int RegCloseKey(System.IntPtr key);
        }
    }
}
