/*
 * Reports disk-space figures as tracking properties at install start. Each of three sizes read
 * from IDiskUsageInfoProvider is added in megabytes only when its Try call succeeds, so a failed
 * read leaves that key out rather than adding zero. End properties are always an empty dictionary.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking;

[ExportEx(typeof(IInstallPropertiesProvider))]
internal class DiskSpacePropertiesProvider : IInstallPropertiesProvider
{
    private readonly IDiskUsageInfoProvider _diskUsageInfoProvider;

    public DiskSpacePropertiesProvider(IDiskUsageInfoProvider diskUsageInfoProvider)
    {
        _diskUsageInfoProvider = diskUsageInfoProvider;
    }

    public IDictionary<string, object> GetStartProperties()
    {
        var startProperties = new Dictionary<string, object>();

        if (_diskUsageInfoProvider.TryGetRecycleBinSize(out var recycleBinSize))
        {
            startProperties.Add("disk_space_to_free_recyclebin_mb", GetSizeInMb(recycleBinSize));
        }

        if (_diskUsageInfoProvider.TryGetSystemDiskFreeSpace(out var systemDiskFreeSpace))
        {
            startProperties.Add("available_disk_space_mb", GetSizeInMb(systemDiskFreeSpace));
        }

        if (_diskUsageInfoProvider.TryGetSystemDriveFreeableTempFolderSpace(out var freeableTempFolderSpace))
        {
            startProperties.Add("disk_space_to_free_usertemp_mb", GetSizeInMb(freeableTempFolderSpace));
        }

        return startProperties;
    }

    public IDictionary<string, object> GetEndProperties()
    {
        return new Dictionary<string, object>();
    }

    /// <summary>
    /// Converts bytes to megabytes by dividing twice by 1024, then rounds to two decimals:
    /// 1,572,864 bytes gives 1.5, and 1,000,000 bytes gives 0.95.
    /// </summary>
    private static double GetSizeInMb(long value) => Math.Round((value / 1024d / 1024d)!,2);
}
