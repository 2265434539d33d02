/*
 * Decides once, at construction, the setup variant. It is WinStore when the setup file's download
 * source equals "winstore" ignoring case, and Online for any other source.
 */
using System;
using DryIocAttributes;


namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(ISetupVariantProvider))]
    public class SetupVariantProvider : ISetupVariantProvider
    {
        public SetupVariantProvider(ISetupFileNameInfoProvider setupFileNameInfoProvider)
        {
            SetupVariant = "winstore".Equals(setupFileNameInfoProvider.SetupFileNameInfo.DownloadSource.Source, StringComparison.OrdinalIgnoreCase)
                ? SetupVariant.WinStore
                : SetupVariant.Online;
        }

        public SetupVariant SetupVariant { get; }
    }
}
