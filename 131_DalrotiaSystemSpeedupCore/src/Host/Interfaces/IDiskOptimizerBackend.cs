/*
 * Exposes disk optimizer profiles keyed by profile type, applies one profile and reports success,
 * and returns the current system settings in the same profile shape.
 */
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Interfaces
{
    public interface IDiskOptimizerBackend
    {
        Dictionary<DiskOptimizerProfileType, DiskOptimizerProfile> GetProfiles();

        bool ApplyProfile(DiskOptimizerProfile profile);

        DiskOptimizerProfile GetSystemState();
    }
}
