/*
 * Holds the Opera state shared by the conditions and the package creator. It decides from the
 * setup file's bundle id whether Opera installation is enabled, and it reads and writes two
 * registry markers. HasOperaBeenInstalled is stored as the string "1" in the common product
 * registry store. Setting it to true also writes a boolean marker under a fixed HKLM key.
 * OperaRegistryKeysExist probes for an Opera Software key across both hives and both registry
 * views.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using System;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using DryIocAttributes;
using Microsoft.Win32;
using RegistryView = Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry.RegistryView;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Opera
{
    public enum OperaMode
    {
        Disabled,
        AutomaticInstallation,
    }

    public interface IOperaInstallationInfo
    {
        OperaMode Mode { get; }
        bool HasOperaBeenInstalled { get; set; }
    }

    public interface IOperaInstallationDetector
    {
        bool WasInstalledByDalrotia { get; }
        bool OperaRegistryKeysExist { get; }
    }

    [ExportEx(typeof(IOperaInstallationInfo))]
    [ExportEx(typeof(IOperaInstallationDetector))]
    public class OperaInstallationInfo : IOperaInstallationInfo, IOperaInstallationDetector
    {
        /// <summary>
        /// Matched with Enumerable.Contains under default string equality, so "sptl1" enables Opera
        /// while "SPTL1" does not.
        /// </summary>
        private readonly string[] _bundlesWithOpera = { "sptl1", "fass0", "fass1" };

        private readonly IRegistry _registry;
        private readonly ICommonDalrotiaRegistry _commonDalrotiaRegistry;
        private readonly ISetupFileNameInfoProvider _setupFileNameInfoProvider;

        /// <summary>
        /// Value name in the common registry store that holds "1" after a recorded successful
        /// install.
        /// </summary>
        private const string OperaInstalledFlagKeyName = "bootstrapperOperaInstalled";
        private const string DalrotiaSecurityRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Security";
        private const string OperaWasInstalledByDalrotia = "WasOperaInstalledByDalrotia";
        private const string SoftwareOperaSubKey = @"Software\Opera Software";

        public OperaInstallationInfo(IRegistry registry, ICommonDalrotiaRegistry commonDalrotiaRegistry, ISetupFileNameInfoProvider setupFileNameInfoProvider)
        {
            _registry = registry;
            _commonDalrotiaRegistry = commonDalrotiaRegistry;
            _setupFileNameInfoProvider = setupFileNameInfoProvider;
        }

        public OperaMode Mode
        {
            get
            {
                // For example, BundleId "fass0" gives AutomaticInstallation, while "abc" or null
                // gives Disabled.
                if (_bundlesWithOpera.Contains(_setupFileNameInfoProvider.SetupFileNameInfo.BundleId) == false)
                {
                    return OperaMode.Disabled;
                }

                return OperaMode.AutomaticInstallation;
            }
        }

        /// <summary>
        /// Serves as a flag whether Opera is in the system.
        /// </summary>
        public bool HasOperaBeenInstalled
        {
            // A missing value reads as "0", so only the exact string "1" counts as installed.
            get { return _commonDalrotiaRegistry.Read(OperaInstalledFlagKeyName, "0") == "1"; }
            set
            {
                if (value)
                {
                    _commonDalrotiaRegistry.Write(OperaInstalledFlagKeyName, "1");
                    WasInstalledByDalrotia = true;
                }
                else
                {
                    // False deletes the value instead of writing "0", and the getter then falls
                    // back to "0". It does not touch the WasInstalledByDalrotia marker.
                    _commonDalrotiaRegistry.Delete(OperaInstalledFlagKeyName);
                }
            }
        }

        /// <summary>
        /// Serves as a sanity the Opera was installed by a product of Dalrotia.
        /// </summary>
        public bool WasInstalledByDalrotia
        {
            // Reads false when the value is absent.
            get { return _registry.Read(DalrotiaSecurityRegistryKey, OperaWasInstalledByDalrotia, false); }
            private set
            {
                // Only true is ever written and false is ignored, so once set the marker persists.
                // It is set only through HasOperaBeenInstalled.
                if (value)
                {
                    _registry.Write(DalrotiaSecurityRegistryKey, OperaWasInstalledByDalrotia, true);
                }
            }
        }

        public bool OperaRegistryKeysExist
        {
            get
            {
                RegistryHive[] hives = { RegistryHive.LocalMachine, RegistryHive.CurrentUser };
                RegistryView[] views = { RegistryView.Registry32, RegistryView.Registry64 };

                // Makes four probes in order: HKLM 32-bit, HKLM 64-bit, HKCU 32-bit and HKCU
                // 64-bit. Any stops at the first key found, so later probes are skipped.
                return hives
                    .SelectMany(hive => views.Select(view => _registry.Exists((hive == RegistryHive.LocalMachine ? @"HKEY_LOCAL_MACHINE\" : @"HKEY_CURRENT_USER\") + SoftwareOperaSubKey, view)))
                    .Any(x => x);
            }
        }
    }
}
