/*
 * Creates and deletes a scheduled task for the fallback updater, and each call reports success as
 * a bool.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater
{
    internal interface IFallbackUpdaterScheduledTask
    {
        bool Create();

        bool Delete();
    }
}
