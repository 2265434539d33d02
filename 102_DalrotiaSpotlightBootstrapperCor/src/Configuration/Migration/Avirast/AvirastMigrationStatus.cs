/*
 * Holds one settable IsRunning flag with no logic, exported as IAvirastMigrationStatus for other
 * components.
 */
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast
{
    [ExportEx(typeof(IAvirastMigrationStatus))]
    public class AvirastMigrationStatus : IAvirastMigrationStatus
    {
        public bool IsRunning { get; set; }
    }
}
