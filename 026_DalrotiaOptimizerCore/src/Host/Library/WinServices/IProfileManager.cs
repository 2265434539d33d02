/*
 * Loads profiles and reads the machine's services; the snapshot type that
 * GetWindowsServicesSnapshot returns matches GetDifference's pre argument, which gives a
 * per-service difference map keyed by name.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public interface IProfileManager
    {
        Dictionary<string, IProfile> LoadProfiles(IServiceSettingsManager settings, string UILanguage);

        Dictionary<string, IWinService> GetWindowsServices();

        Dictionary<string, IServiceBase> GetWindowsServicesSnapshot();

        Dictionary<string, IServiceDiff> GetDifference(Dictionary<string, IServiceBase> pre, bool permanent);

        IActiveProfile CurrentProfile { get; }
    }
}
