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
            Hive = hive;
        }

        /// <summary>An open key of Microsoft.Win32.RegistryKey, owned and closed on release.</summary>
        internal SafeRegistryHandle(RegistryKey key) : this(new System.IntPtr(1), true)
        {
            Key = key;
        }

        internal RegistryHive Hive { get; }

        internal RegistryKey Key { get; }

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
            Key?.Close(); // the key as Microsoft.Win32.RegistryKey holds it (Mono's registry where advapi32 is missing)
            return true;
        }
    }
}
