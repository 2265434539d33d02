namespace Dalrotia.OE.WinCore.Interface
{
    #region Uses

    using System;

    #endregion

    /// <summary>
    /// Represents the running state of the service
    /// </summary>
    public enum WindowsServiceStatus
    {
        /// <summary>
        /// NotRunning is value 0, so an uninitialised status reads as not running.
        /// </summary>
        NotRunning,

        Running,
        Stopped
    }

    /// <summary>
    /// An observer that watches the status of a specific Windows Service and
    /// raises an event once the state of the corresponding service has changed.
    /// The first event is raised on Started even if the initial connection status 
    /// was offline.
    ///  
    /// The class can be created before the service is started.
    /// 
    /// Implementation
    /// --------------
    /// Name of Windows Service and process to monitor can be changed using
    /// WindowsServiceStatusManager
    /// It will also open or re-open the control pipe when the Windows Service has started.
    /// When the Service is running the monitor sends StatusRequest peridically and the 
    /// Status of the Windows service is calculated using response
    /// 
    /// The monitor is disposed and kept as invalid if the Windows Service is stopped. Before
    /// each stop or start operation, make sure to dispose() and reinitialize the instance.
    /// </summary>
    public interface IServiceStatusMonitor : IDisposable
    {
        /// <summary>
        /// The first event fires on start even when nothing changed, so handlers must tolerate
        /// receiving the same status twice.
        /// </summary>
        event EventHandler<StatusChangedEventArgs<WindowsServiceStatus>> StatusChanged;

        WindowsServiceStatus Status { get; }
    }
}
