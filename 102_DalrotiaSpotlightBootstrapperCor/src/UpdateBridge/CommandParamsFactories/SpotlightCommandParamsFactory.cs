/*
 * Builds the parameter object that describes the installed application to the update service. It
 * gathers the application version, the chosen culture, the OS, .NET and WebView2 versions, SHA-2
 * support and the stored download source. The registry key for the download source is composed
 * once in the constructor from the product's company and product names. Create reads every other
 * value afresh on each call.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.UpdateBridge;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using Dalrotia.Spotlight.Bootstrapper.ProductLabel.Common.Interfaces;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge.CommandParamsFactories;

[ExportEx(typeof(ISpotlightCommandParamsFactory))]
public class SpotlightCommandParamsFactory : ISpotlightCommandParamsFactory
{
    private readonly IFrameworkVersionProvider _frameworkVersionProvider;
    private readonly IRegistry _registry;
    private readonly string _spotlightRegistryKey;
    private readonly ISpotlightVersion _spotlightVersion;
    private readonly ISha2AvailabilityProvider _sha2AvailabilityProvider;
    private readonly ICurrentCultureProvider _currentCultureProvider;
    private readonly IVersionHelper _versionHelper;
    private readonly IWebView2Info _webView2;

    public SpotlightCommandParamsFactory(ICurrentCultureProvider currentCultureProvider,
        IVersionHelper versionHelper, IRegistry registry,
        IFrameworkVersionProvider frameworkVersionProvider, IWebView2Info webView2,
        ISha2AvailabilityProvider sha2AvailabilityProvider, ISpotlightVersion spotlightVersion, IProduct product)
    {
        _currentCultureProvider = currentCultureProvider;
        _versionHelper = versionHelper;
        _registry = registry;
        _frameworkVersionProvider = frameworkVersionProvider;
        _webView2 = webView2;
        _sha2AvailabilityProvider = sha2AvailabilityProvider;
        _spotlightVersion = spotlightVersion;
        // With company C and product P, the key is HKEY_LOCAL_MACHINE\SOFTWARE\C\P.
        _spotlightRegistryKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\" + product.CompanyName + "\\" + product.ProductName;
    }

    public SpotlightCommandParams Create(string source)
    {
        // TryGetVersion reports whether the application is installed; when it is not,
        // ProductVersion is sent as an empty string rather than null.
        var spotlightAppInstalled = _spotlightVersion.TryGetVersion(out var spotlightVersion);

        // DownloadSource falls back to an empty string when the value is absent. Both .NET fields
        // become null when no installed framework version is found. The OS version keeps three
        // parts and the culture name is lowercased.
        var spotlightParams = new SpotlightCommandParams
        {
            ProductId = 2239,
            ProductVersion = spotlightAppInstalled ? spotlightVersion.ToString() : string.Empty,
            ProductLanguage = _currentCultureProvider.FourLetterLanguage.ToLowerInvariant(),
            LicenseNumber = string.Empty,
            OsVersion = _versionHelper.GetOsVersion().ToString(3),
            DownloadSource =
                _registry.Read(_spotlightRegistryKey, "DownloadSource", string.Empty),
            DotNetInstalledVersion = _frameworkVersionProvider.GetInstalledVersion()?.ToString(),
            DotNetCurrentVersion = _frameworkVersionProvider.GetInstalledVersion()?.ToString(),
            WebView2Version = _webView2.GetVersion(),
            IsSha2Supported = _sha2AvailabilityProvider.IsAvailable(),
            Source = source
        };
        return spotlightParams;
    }
}
