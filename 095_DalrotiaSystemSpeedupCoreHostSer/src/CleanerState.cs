/*
 * Lists the states a cleaner moves through: stopped, scanning or repairing.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    internal enum CleanerState
    {
        Stopped,
        Scanning,
        Repairing,
    }
}
