/*
 * Reports the WebView2 runtime version read from the registry, and whether WebView2 can be used.
 * Use needs both a recorded runtime version and a .NET Framework version of at least 4.6.2 from
 * the version provider.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
    [ExportEx(typeof(IWebView2Info))]
    public sealed class WebView2Info : IWebView2Info
    {
        private const string WebView2RuntimeRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

        private readonly IRegistry _registry;
        private readonly IFrameworkVersionProvider _frameworkVersionProvider;

        public WebView2Info(
            IRegistry registry,
            IFrameworkVersionProvider frameworkVersionProvider)
        {
            _registry = registry;
            _frameworkVersionProvider = frameworkVersionProvider;
        }

        /// <summary>
        /// The framework lookup runs only when a version string exists. A null framework version,
        /// meaning none was detected, makes the comparison false rather than throwing, so
        /// IsAvailable is false.
        /// </summary>
        public bool IsAvailable => !string.IsNullOrEmpty(GetVersion())
            && _frameworkVersionProvider.GetInstalledVersion() >= new Version(4, 6, 2);

        public string GetVersion()
        {
            // Reads the "pv" value, passing string.Empty as the default, so callers test the
            // result with IsNullOrEmpty.
            return _registry.Read(WebView2RuntimeRegKey, "pv", string.Empty);
        }
    }
}
