/*
 * Turns each kind of detection description into a detector that can tell whether a package is
 * installed. The choice is made by the runtime type of the DetectionInfo, and each detector gets
 * only the services it needs. Browser extensions are routed on to a second choice by browser. Any
 * unknown kind or browser causes an ArgumentException.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Registration;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
    /// <summary>
    /// Registers the class with DryIoc as the implementation of IPackageDetectorFactory, so the
    /// container supplies the four services.
    /// </summary>
    [ExportEx(typeof(IPackageDetectorFactory))]
    public class PackageDetectorFactory: IPackageDetectorFactory
    {
        private readonly IRegistry _registry;
        private readonly IUninstallKeyProcessor _keyProcessor;
        private readonly IFrameworkVersionProvider _frameworkVersionProvider;
        private readonly IFileSystemUtils _fileSystemUtils;

        public PackageDetectorFactory(IRegistry registry, IUninstallKeyProcessor keyProcessor, IFrameworkVersionProvider frameworkVersionProvider, IFileSystemUtils fileSystemUtils)
        {
            _registry = registry;
            _keyProcessor = keyProcessor;
            _frameworkVersionProvider = frameworkVersionProvider;
            _fileSystemUtils = fileSystemUtils;
        }

        /// <summary>
        /// Every call builds a new detector, and nothing is cached between calls.
        /// </summary>
        public IPackageDetector Create(DetectionInfo detectionInfo)
        {
            switch (detectionInfo)
            {
                case UninstallKeyDetectionInfo uninstallDetectionInfo:
                    return new UninstallKeyPackageDetector(uninstallDetectionInfo, _keyProcessor);
                case RegistryInfo registryDetectionInfo:
                    // Each registry or .NET detector gets its own typed logger from the static
                    // LoggerFactory, not one injected here.
                    return new RegistryPackageDetector(registryDetectionInfo, LoggerFactory.GetTypedLogger<RegistryPackageDetector>());
                case DotNetDetectionInfo dotNetDetectionInfo:
                    return new DotNetPackageDetector(dotNetDetectionInfo, _frameworkVersionProvider, LoggerFactory.GetTypedLogger<DotNetPackageDetector>());
                case BrowserExtensionDetectionInfo browserExtensionDetectionInfo:
                    // Only the extension id and the browser are passed on, so the detector never
                    // sees the rest of the detection info.
                    return CreateBrowserExtensionPackageDetector(browserExtensionDetectionInfo.ExtensionId, browserExtensionDetectionInfo.Browser);
                case UninstallerFileDetectionInfo uninstallerFileDetectionInfo:
                    return new UninstallerFilePackageDetector(uninstallerFileDetectionInfo, _fileSystemUtils);
                // This kind needs no data or services, and its detector always reports the package
                // as not installed.
                case NeverDetectedInfo _:
                    return new AlwaysNotInstalledPackageDetector();
                default:
                    // The message names the concrete type that had no matching case.
                    throw new ArgumentException($"Unsupported type {detectionInfo.GetType()}", nameof(detectionInfo));
            }
        }

        /// <summary>
        /// Both supported browsers check the registry for the extension; any other Browser value
        /// throws.
        /// </summary>
        private IPackageDetector CreateBrowserExtensionPackageDetector(string extensionId, Browser browser)
        {
            switch (browser)
            {
                case Browser.Chrome: return new ChromeBrowserExtensionPackageDetector(extensionId, _registry);
                case Browser.Edge: return new EdgeBrowserExtensionPackageDetector(extensionId, _registry);
                default:
                    throw new ArgumentException($"Unsupported browser {browser}", nameof(browser));
            }
        }
    }
}
