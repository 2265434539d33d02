/*
 * Detects an installed package from uninstall registry entries. For each key the processor
 * selects, it takes a quiet or plain uninstall string, and it reports the first key that has one.
 * That string becomes the uninstall string of the installed state.
 */
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Registration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
    public class UninstallKeyPackageDetector : IPackageDetector
    {
        private readonly UninstallKeyDetectionInfo _info;
        private readonly IUninstallKeyProcessor _keyProcessor;

        public UninstallKeyPackageDetector(
            UninstallKeyDetectionInfo info,
            IUninstallKeyProcessor keyProcessor)
        {
            _info = info;
            _keyProcessor = keyProcessor;
        }

        public PackageState Detect()
        {
            // FirstOrDefault keeps only the first installed state. The ?? turns an empty sequence,
            // or one with no installed entries, into NotInstalled.
            return _keyProcessor
                .Select(_info, (key, operations) =>
                {
                    // QuietUninstallString is preferred. If it is null or empty, UninstallString
                    // is used; for example, an empty quiet string with "x" as the plain one yields
                    // Installed("x").
                    var uninstallString = new[] { "QuietUninstallString", "UninstallString" }
                        .Select(val => operations.GetValue(key, val))
                        .FirstOrDefault(str => !string.IsNullOrEmpty(str));

                    return uninstallString != null
                        ? PackageState.Installed(uninstallString)
                        : PackageState.NotInstalled();
                })
                .FirstOrDefault(state => state.IsInstalled) ?? PackageState.NotInstalled();
        }
    }
}
