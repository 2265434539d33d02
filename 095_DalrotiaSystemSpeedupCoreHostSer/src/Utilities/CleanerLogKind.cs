using ServiceStack.Text;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    /// <summary>
    /// Success is member zero, so an unset CleanerLogKind reads as Success.
    /// </summary>
    public enum CleanerLogKind
    {
        Success,
        Failure,
        // used by the device optimization worker's cleaner (123), declared nowhere
        Repaired = Success,
        NotRepaired = Failure
    }
}
