/*
 * Contract for session-scoped maintenance and notifications, with resets for the notification and
 * for maintenance data.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IOnWatchService
    {
        void PerformMaintenance(int sessionId);

        void ShowNotification(int sessionId);

        void ResetNotification();

        void ClearMaintenanceData();
    }
}
