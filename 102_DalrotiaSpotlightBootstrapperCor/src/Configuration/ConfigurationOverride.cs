/*
 * Holds per-package overrides keyed by package id and looks one up. The attribute routes
 * conversion of this type through ConfigurationOverrideTypeConverter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
  [TypeConverter(typeof (ConfigurationOverrideTypeConverter))]
  public class ConfigurationOverride
  {
    private readonly IDictionary<string, PackageInfoOverride> _packageInfoOverrides;

    public ConfigurationOverride(IDictionary<string, PackageInfoOverride> packageInfoOverrides) => this._packageInfoOverrides = packageInfoOverrides;

    public bool TryGetPackageInfoOverride(
      string packageId,
      out PackageInfoOverride packageInfoOverride)
    {
      // The lookup uses whatever key comparer the supplied dictionary was built with, so case
      // rules for package ids are set by the caller.
      return this._packageInfoOverrides.TryGetValue(packageId, out packageInfoOverride);
    }
  }
}
