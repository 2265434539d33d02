/*
 * Client proxies for the repair hosts of three cleaners. The Junk, Registry and Privacy subclasses
 * differ only in the registration name taken from CleanerName, and all share RepairServiceBase.
 * StartRepair sends a start request only when the host is not already running a repair. It then
 * attaches one polling task that reads GetStatus each second, raises OnProgress while the status
 * is InProgress and raises OnFinished once it is not. The _pollTask field is the shared guard
 * against a second poller, and it is cleared when polling ends or fails.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Dalrotia.Optimizer.Common.Tools;


namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
  public class JunkRepairService : RepairServiceBase
  {
    #region Class members and constructor
    /// <summary>
    /// The enum member's name is the registration name, so CleanerName.Junk yields "Junk"; renaming
    /// the enum member changes this string.
    /// </summary>
    protected override string HostServiceRegistrationName => CleanerName.Junk.ToString();
    #endregion
  }

  public class RegistryRepairService : RepairServiceBase
  {
    #region Class members and constructor
    protected override string HostServiceRegistrationName => CleanerName.Registry.ToString();
    #endregion
  }

  public class PrivacyRepairService : RepairServiceBase
  {
    #region Class members and constructor
    protected override string HostServiceRegistrationName => CleanerName.Privacy.ToString();
    #endregion
  }

  public class RepairServiceBase : ClientBaseService, IRepairServiceClient, 
                                   IRepairServiceBase, IRepairServiceEvents
  {
    #region Class members and constructor
    /// <summary>
    /// Non-null while a poller exists; StartRepair checks it before creating another, and both the
    /// normal and the error path of the poller reset it to null.
    /// </summary>
    private Task _pollTask = null;
    private bool IsRepairRunning()
    {
      DefaultResponse resp = GetStatus();
      return resp.Response == EResponse.InProgress;
    }
    protected override Type HostServiceType => typeof(IRepairServiceHost);
    #endregion

    #region IRepairServiceClient impl.

    public RepairStatusResponse GetStatus()
    {
      return SendRequest<RepairStatusResponse>(MethodInfo.GetCurrentMethod());
    }
    /// <summary>
    /// If a repair is already in progress, no new request is sent and OnStarted is not raised, but
    /// a poller is still attached when none exists, so callers joining a running repair still get
    /// progress events.
    /// </summary>
    public DefaultResponse StartRepair(RepairStartRepairArgs args)
    {
      if (!IsRepairRunning())
      {
        Log.Verbose(LogModule.Repair, "StartRepair " + HostServiceRegistrationName + ": Starting new repair");
        DefaultResponse resp = SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
        // A rejected start returns Failed before any poller is created.
        if (resp.Response != EResponse.Success)
        {
          Log.Error(LogModule.Repair, "StartRepair " + HostServiceRegistrationName + ": Error starting new repair");
          return new DefaultResponse { Response = EResponse.Failed };
        }

        // don't wait, start status thread
        if (OnStarted != null)
          OnStarted(this);
      }
      if (_pollTask == null)
      {
        _pollTask = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, new Action(
          () =>
          {
            Log.Verbose(LogModule.Repair, "StartRepair " + HostServiceRegistrationName + ": Starting poll thread");
            RepairStatusResponse statusResponse = GetStatus();
            // The first status is read before the loop, so a repair that has already finished goes
            // straight to OnFinished without any OnProgress.
            while (statusResponse.Response == EResponse.InProgress)
            {
              if (OnProgress != null)
              {
                OnProgress(this, new ScannerProgressEventArgs()
                {
                  TotalCount = statusResponse.TotalRepairedItems,
                  SelectedCount = statusResponse.CheckedRepairItems,
                  TotalSize = statusResponse.TotalRepairedSize,
                  SelectedSize = statusResponse.CheckedRepairSize
                });
                Log.Info(LogModule.All, "*** TotalCount " + statusResponse.TotalRepairedItems.ToString(), false);
              }
              Thread.Sleep(1000);
              statusResponse = GetStatus();
            }
            // OnFinished carries the counters from the last status read, the one whose
            // non-InProgress value ended the loop.
            if (OnFinished != null)
            {
              OnFinished(this, new ScannerProgressEventArgs()
              {
                TotalCount = statusResponse.TotalRepairedItems,
                SelectedCount = statusResponse.CheckedRepairItems,
                TotalSize = statusResponse.TotalRepairedSize,
                SelectedSize = statusResponse.CheckedRepairSize
              });
              Log.Info(LogModule.All, "*** TotalCount " + statusResponse.TotalRepairedItems.ToString(), false);
            }
            _pollTask = null;
          }), (exception) =>
                {
                  Log.Error(LogModule.Repair, HostServiceRegistrationName + " polling error: " + exception.Message);
                  if (OnFinished != null)
                  {
                    OnFinished(this, new ScannerProgressEventArgs()
                    {
                      TotalCount = 0,
                      SelectedCount = 0,
                      TotalSize = 0,
                      SelectedSize = 0
                    });
                  }
                  _pollTask = null;
                }
                                                 );
      }
      // Success here only means a repair was started or was already running; progress and results
      // arrive through the events.
      return new DefaultResponse { Response = EResponse.Success };
    }
    /// <summary>
    /// Cancelling leaves the poller alone; it stops once the host reports a status other than
    /// InProgress.
    /// </summary>
    public DefaultResponse CancelRepair()
    {
      Log.Info(LogModule.Repair, "CancelRepair " + HostServiceRegistrationName, false);
      return SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
    }
    #endregion
    #region IRepairServiceEvents impl.
    public event ScannerProgressEventHandler OnProgress;
    public event ScannerFinishedEventHandler OnFinished;
    public event ScannerStartedEventHandler OnStarted;
    #endregion
  }
}
