/*
 * Finds the highest installed .NET Framework version by reading registry values. The 4.5-and-later
 * Release number is tried first, then the 4.0 install flags, then the 3.5 install flag. The first
 * probe that yields a version ends the search, and null means none was found.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
    [ExportEx(typeof(IFrameworkVersionProvider))]
    public class FrameworkVersionProvider : IFrameworkVersionProvider
    {
        private readonly IRegistry _registry;

        public FrameworkVersionProvider(IRegistry registry)
        {
            _registry = registry;
        }

        public Version GetInstalledVersion()
        {
            // The order matters: a machine with 4.5 or later also sets the v4 Install flags, so
            // checking v4 first would report 4.0 instead of the real version.
            if (TryDetect45Based(out Version version)
                || TryDetectV4(out version)
                || TryDetectV35(out version))
            {
                return version;
            }
            else
            {
                return null;
            }
        }

        // https://raw.githubusercontent.com/microsoft/dotnet-framework-docs-pr_debug/live/docs/framework/migration-guide/how-to-determine-which-versions-are-installed.md
        private bool TryDetect45Based(out Version version)
        {
            version = null;

            // The third argument, 0, is the default passed to Read, and it lies below every
            // threshold below.
            int releaseKey = _registry.Read("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full", "Release", 0);
            // Thresholds run from highest to lowest, so the first one passed gives the newest
            // version. For example, a Release of 461814 fails 528040 but passes 461808 and gives
            // 4.7.2. Any value at or above 528040, however large, is reported as 4.8.
            if (releaseKey >= 528040)
            {
                version = new Version(4, 8);
            }
            else if (releaseKey >= 461808)
            {
                version = new Version(4, 7, 2);
            }
            else if (releaseKey >= 461308)
            {
                version = new Version(4, 7, 1);
            }
            else if (releaseKey >= 460798)
            {
                version = new Version(4, 7);
            }
            else if (releaseKey >= 394802)
            {
                version = new Version(4, 6, 2);
            }
            else if (releaseKey >= 394254)
            {
                version = new Version(4, 6, 1);
            }
            else if (releaseKey >= 393295)
            {
                version = new Version(4, 6);
            }
            else if (releaseKey >= 379893)
            {
                version = new Version(4, 5, 2);
            }
            else if (releaseKey >= 378675)
            {
                version = new Version(4, 5, 1);
            }
            else if (releaseKey >= 378389)
            {
                version = new Version(4, 5);
            }

            // A Release below 378389 leaves version null, so the caller goes on to the v4 check.
            return version != null;
        }

        private bool TryDetectV4(out Version version)
        {
            version = null;
            // Either the Full or the Client subkey reporting Install equal to 1 counts as 4.0. The
            // || skips the Client read when Full already matches.
            if (_registry.Read("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full", "Install", 0) == 1 
                || _registry.Read("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\NET Framework Setup\\NDP\\v4\\Client", "Install", 0) == 1)
            {
                version = new Version(4, 0);
            }

            return version != null;
        }

        private bool TryDetectV35(out Version version)
        {
            version = null;
            // Last fallback. If this also fails, GetInstalledVersion returns null.
            if (_registry.Read("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\NET Framework Setup\\NDP\\v3.5", "Install", 0) == 1)
            {
                version = new Version(3, 5);
            }

            return version != null;
        }
    }
}
