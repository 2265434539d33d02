// The service (076) guards the optimized startup entries through ICleanOptimizedStartupEntries, which only the
// older BootOptimizerService (left out) implements; the newer BootProtectService does that job (its Run).
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class BootProtectService : ICleanOptimizedStartupEntries
    {
        public void GuardOptimizedEntries() => Run(new BootProtectRunArgs());
    }
}
