namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using System;

    #endregion

    /// <summary>
    /// Host-side events raised when a repair begins and ends.
    /// </summary>
    public interface IRepairServiceHostCommunication
    {
        #region Events.

        //  Notify consumers that the repairer has started.
        event EventHandler<RepairedEventArgs> RepairStarted;

        //  Notify consumers that the repairer has finished.
        event EventHandler<RepairedEventArgs> RepairFinished;

        #endregion
    }
}
