/*
 * Exposes disk optimizer profiles keyed by profile type, applies one profile, and reads the
 * current system state as a profile.
 */
using System.Collections.Generic;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Interfaces
{
    public interface IDiskOptimizerBackend
    {
        Dictionary<DiskOptimizerProfileType, DiskOptimizerProfile> GetProfiles();
        bool ApplyProfile(DiskOptimizerProfile profile);
        DiskOptimizerProfile GetSystemState();
    }
}
