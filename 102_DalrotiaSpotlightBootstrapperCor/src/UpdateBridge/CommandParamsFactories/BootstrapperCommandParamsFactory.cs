/*
 * Builds the parameter object that identifies the bootstrapper itself to the update service. It
 * combines the bootstrapper's version, the chosen culture name and the OS version with the
 * caller's source tag.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.UpdateBridge;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge.CommandParamsFactories;

[ExportEx(typeof(IBootstrapperCommandParamsFactory))]
public class BootstrapperCommandParamsFactory : IBootstrapperCommandParamsFactory
{
    private readonly IBootstrapperVersion _bootstrapperVersion;
    private readonly ICurrentCultureProvider _currentCultureProvider;
    private readonly IVersionHelper _versionHelper;

    public BootstrapperCommandParamsFactory(ICurrentCultureProvider currentCultureProvider,
        IVersionHelper versionHelper, IBootstrapperVersion bootstrapperVersion)
    {
        _currentCultureProvider = currentCultureProvider;
        _versionHelper = versionHelper;
        _bootstrapperVersion = bootstrapperVersion;
    }

    public BootstrapperCommandParams Create(string source)
    {
        // Version.ToString(4) needs all four version parts to be defined and throws otherwise. The
        // OS version keeps three parts, such as 10.0.19045, and the culture name is lowercased, so
        // de-DE is sent as de-de.
        var bootstrapperParams = new BootstrapperCommandParams
        {
            ProductId = 2241,
            ProductVersion = _bootstrapperVersion.Value.ToString(4),
            ProductLanguage = _currentCultureProvider.FourLetterLanguage.ToLowerInvariant(),
            LicenseNumber = string.Empty,
            OsVersion = _versionHelper.GetOsVersion().ToString(3),
            Source = source
        };
        return bootstrapperParams;
    }
}
