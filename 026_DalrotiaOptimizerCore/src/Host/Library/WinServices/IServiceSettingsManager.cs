/*
 * Service settings that also accept a write-only string-to-string map.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public interface IServiceSettingsManager: IServiceSettings
    {
        Dictionary<string, string> ServiceRegValues { set; }
    }
}
