/*
 * Per-session maintenance and notification, plus clearing of maintenance data.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IOnWatchService
	{
		void PerformMaintenance(int sessionId);

		void ShowNotification(int sessionId);

	    void ClearMaintenanceData();
	}
}
