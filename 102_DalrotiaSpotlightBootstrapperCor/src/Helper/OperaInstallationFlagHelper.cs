/*
 * Keeps two yes/no flags for the browser package in the common registry store: one enables
 * offering the package, and the other records that it was installed. Each property reads or writes
 * the store directly and keeps no copy in memory.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(IOperaInstallationFlagHelper))]
    public class OperaInstallationFlagHelper : IOperaInstallationFlagHelper
    {
        private const string OperaInstallationFlagKeyName = "bootstrapperInstallOpera";
        private const string OperaInstalledFlagKeyName = "bootstrapperOperaInstalled";

        private readonly ICommonDalrotiaRegistry _commonDalrotiaRegistryHelper;

        public OperaInstallationFlagHelper(ICommonDalrotiaRegistry commonDalrotiaRegistryHelper)
        {
            _commonDalrotiaRegistryHelper = commonDalrotiaRegistryHelper;
        }

        public bool IsOperaInstallationEnabled
        {
            // True only when Read returns exactly "1"; any other string, such as "0", reads as
            // false.
            get { return _commonDalrotiaRegistryHelper.Read(OperaInstallationFlagKeyName, "0") == "1"; }
            set
            {
                if (value)
                {
                    _commonDalrotiaRegistryHelper.Write(OperaInstallationFlagKeyName, "1");
                }
                else
                {
                    // Clearing deletes the value instead of writing "0".
                    _commonDalrotiaRegistryHelper.Delete(OperaInstallationFlagKeyName);
                }
            }
        }

        public bool HasOperaBeenInstalled
        {
            // Uses the same encoding as the enable flag, under its own key. The browser package's
            // post-install action sets it after a successful install.
            get { return _commonDalrotiaRegistryHelper.Read(OperaInstalledFlagKeyName, "0") == "1"; }
            set
            {
                if (value)
                {
                    _commonDalrotiaRegistryHelper.Write(OperaInstalledFlagKeyName, "1");
                }
                else
                {
                    _commonDalrotiaRegistryHelper.Delete(OperaInstalledFlagKeyName);
                }
            }
        }
    }
}
