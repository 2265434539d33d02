/*
 * Watches the service named by ServiceName on a background thread and raises StatusChanged with
 * Running or Stopped when the observed status changes. The constructor sets the name and starts
 * the thread only if the name is accepted; without a thread, Status always reports Stopped. Each
 * loop pass reads the status, compares it with the previous read, then blocks up to 60 seconds in
 * WaitForStatus for the opposite state. Dispose sets the shutdown event that the loop checks
 * between waits, then escalates to Interrupt and Abort if the thread has not ended.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
  public class ServiceStatusMonitor : IServiceStatusMonitor, IDisposable
  {
    private const string ServiceName = "Dalrotia.ServiceHost";

    /// <summary>
    /// Used both as the WaitForStatus limit and as the pause between polls when the service cannot
    /// be found.
    /// </summary>
    private readonly TimeSpan waitTimeOut = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Set on every loop pass, but only the constructor waits on it, so only the first signal
    /// matters.
    /// </summary>
    private readonly EventWaitHandle monitorThreadStartedEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
    private readonly ManualResetEvent monitorThreadShutdownEvent = new ManualResetEvent(false);
    private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
    private readonly IServiceController serviceToMonitor;
    /// <summary>
    /// Baseline for the first loop pass, so an event fires only if the status changed after the
    /// constructor read it.
    /// </summary>
    private readonly ServiceControllerStatus initialStatus;
    private Thread checkServiceStatusThread;

    public ServiceStatusMonitor() : this(new ServiceControllerWrapper())
    {

    }

    internal ServiceStatusMonitor(IServiceController serviceToMonitor)
    {
      this.serviceToMonitor = serviceToMonitor;

      if (InitializeServiceName())
      {
        initialStatus = ReadCurrentStatus();
        checkServiceStatusThread = new Thread(MonitoringThread);
        checkServiceStatusThread.IsBackground = true;
        checkServiceStatusThread.Start();
        // Gives the thread up to 10 seconds to take its first reading; the constructor carries on
        // even if that time runs out.
        monitorThreadStartedEvent.WaitOne(TimeSpan.FromSeconds(10));
      }
    }

    public event EventHandler<StatusChangedEventArgs<WindowsServiceStatus>> StatusChanged;

    public WindowsServiceStatus Status
    {
      get
      {
        // Without a running monitor the service is not queried, and Stopped is returned.
        if (IsMonitoringThreadRunning)
        {
          var currentStatus = ReadCurrentStatus();
          if (currentStatus == ServiceControllerStatus.Running)
          {
            return WindowsServiceStatus.Running;
          }
        }

        return WindowsServiceStatus.Stopped;
      }
    }

    internal bool IsMonitoringThreadRunning
    {
      get { return checkServiceStatusThread != null; }
    }

    private void MonitoringThread()
    {
      ServiceControllerStatus oldServiceControllerStatus = initialStatus;

      try
      {
        // WaitOne(0) polls the shutdown event without blocking.
        while (!monitorThreadShutdownEvent.WaitOne(0))
        {
          var currentServiceControllerStatus = ReadCurrentStatus();
          monitorThreadStartedEvent.Set();

          if (oldServiceControllerStatus != currentServiceControllerStatus)
          {
            // Raw statuses are compared, so a move from Stopped to StartPending still raises the
            // event, reporting Stopped.
            OnStatusChanged(currentServiceControllerStatus);
          }

          // Running waits for Stopped; any other status, such as Paused, waits for Running.
          var nextExpectedStatus = currentServiceControllerStatus == ServiceControllerStatus.Running
                                    ? ServiceControllerStatus.Stopped
                                    : ServiceControllerStatus.Running;

          WaitForStatusChange(nextExpectedStatus);

          oldServiceControllerStatus = currentServiceControllerStatus;
        }
      }
      catch (ThreadInterruptedException)
      {
      }
    }

    private bool InitializeServiceName()
    {
      try
      {
        // Any failure here is logged and returns false, so the constructor starts no thread.
        // ArgumentNullException must be caught before ArgumentException because it derives from
        // it.
        serviceToMonitor.ServiceName = ServiceName;
      }
      catch (InvalidOperationException)
      {
        logger.Value.Debug(string.Format("Monitoring thread: The service '{0}' was not found. It may not be installed. Monitoring thread not started.", ServiceName));
        return false;
      }
      catch (ArgumentNullException)
      {
        logger.Value.Debug("Monitoring thread: The service name is null. Monitoring thread not started.");
        return false;
      }
      catch (ArgumentException)
      {
        logger.Value.Debug(string.Format("Monitoring thread: The syntax of the service name is invalid: {0}. Monitoring thread not started.", ServiceName));
        return false;
      }

      return true;
    }

    private void OnStatusChanged(ServiceControllerStatus newServiceControllerStatus)
    {
      // Copying the delegate first means an unsubscribe on another thread between the null check
      // and the call cannot leave it null.
      var handler = StatusChanged;
      if (handler != null)
      {
        var newStatus = newServiceControllerStatus == ServiceControllerStatus.Running
                        ? WindowsServiceStatus.Running
                        : WindowsServiceStatus.Stopped;
        handler(this, new StatusChangedEventArgs<WindowsServiceStatus>(newStatus));
      }
    }

    private ServiceControllerStatus ReadCurrentStatus()
    {
      try
      {
        // Refresh is needed because ServiceController caches Status until refreshed.
        serviceToMonitor.Refresh();
        return serviceToMonitor.Status;
      }
      catch (InvalidOperationException)
      {
        logger.Value.Debug(string.Format("The service '{0}' was found. It may not be installed.", ServiceName));
        // A missing or inaccessible service reads as Stopped, matching what Status reports.
        return ServiceControllerStatus.Stopped;
      }
      catch (Win32Exception exc)
      {
        logger.Value.Debug(string.Format("The service '{0}' cannot be accessed: {1}", ServiceName, exc.Message));
        return ServiceControllerStatus.Stopped;
      }
    }

    private void WaitForStatusChange(ServiceControllerStatus nextExpectedStatus)
    {
      try
      {
        // A timeout is swallowed so the loop re-reads the status and waits again.
        serviceToMonitor.WaitForStatus(nextExpectedStatus, waitTimeOut);
      }
      catch (System.ServiceProcess.TimeoutException)
      {
      }
      catch (InvalidOperationException)
      {
        logger.Value.Debug(string.Format("The service '{0}' was found. It may not be installed.", ServiceName));
        // Waiting on the shutdown event polls a missing service once per timeout, while still
        // letting Dispose end the wait early.
        monitorThreadShutdownEvent.WaitOne(waitTimeOut);
      }
    }

    protected virtual void Dispose(bool disposing)
    {
      if (checkServiceStatusThread != null)
      {
        monitorThreadShutdownEvent.Set();
        // Each stage allows the thread 50 ms to finish before the next, harsher stage.
        if (!checkServiceStatusThread.Join(50))
        {
          checkServiceStatusThread.Interrupt();
          if (!checkServiceStatusThread.Join(50))
          {
            checkServiceStatusThread.Abort();
          }
        }

        // Clearing the field makes IsMonitoringThreadRunning false and lets a second Dispose skip
        // the shutdown.
        checkServiceStatusThread = null;
        logger.Value.Debug("Monitor threading Stopped");
      }

      if (disposing)
      {
        monitorThreadStartedEvent.Dispose();
        monitorThreadShutdownEvent.Dispose();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
