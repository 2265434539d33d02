/*
 * Registers a browser extension for installation by writing an update_url value under the
 * browser's machine-wide Extensions registry key, in a subkey named by the extension id. Only
 * Browser.Chrome and Browser.Edge are handled. Any other value throws ArgumentException before
 * anything is written.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Extension
{
    [ExportEx(typeof(IExtensionSideloader))]
    public class BrowserExtensionSideloader : IExtensionSideloader
    {
        private readonly IRegistry _registry;

        public BrowserExtensionSideloader(IRegistry registry)
        {
            _registry = registry;
        }

        public void Sideload(ExtensionPackageInfo extensionPackageInfo)
        {
            switch (extensionPackageInfo.Browser)
            {
                case Browser.Chrome:
                    // The subkey path is the fixed key plus the extension id, and update_url is
                    // the only value written there.
                    _registry.Write(@"HKEY_LOCAL_MACHINE\SOFTWARE\Google\Chrome\Extensions\" + extensionPackageInfo.ExtensionId, "update_url", "https://clients2.google.com/service/update2/crx");
                    break;
                case Browser.Edge:
                    _registry.Write(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Edge\Extensions\" + extensionPackageInfo.ExtensionId, "update_url", "https://edge.microsoft.com/extensionwebstorebase/v1/crx");
                    break;
                default:
                    throw new ArgumentException($"Unsupported browser {extensionPackageInfo.Browser}", nameof(extensionPackageInfo));
            }
        }
    }
}
