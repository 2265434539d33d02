namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    // This interface encapsulates all the functionality exported from the pipe for System Restore.
    // The underlying implementation is contained within the host. 
    // This interface shall not be visible for the UI.
    public interface ISystemRestoreService
    {
        #region Methods.

        /// <summary>
        /// Creating a restore point is split into start, status polling and finish calls.
        /// </summary>
        SystemRestoreResponse StartCreate(SystemRestoreStartCreateArgs args);

        SystemRestoreResponse FinishCreate();

        /// <summary>
        /// Starts a query of restore points; results come from GetSystemRestorePoints once
        /// OnFinished fires.
        /// </summary>
        SystemRestoreResponse QuerySystemRestorePoints();

        SystemRestorePointsResponse GetSystemRestorePoints();

        SystemRestoreResponse RemoveRestorePoint(RestorePointArgs args);

        SystemRestoreResponse RestoreTo(RestorePointArgs args);

        SystemRestoreCreateStatusResponse GetCreateStatus();

        event OnGetRestorePointsListFinished OnFinished;
        #endregion
    }
}
