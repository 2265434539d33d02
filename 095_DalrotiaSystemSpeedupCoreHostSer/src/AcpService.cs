/*
 * Re-applies and reports on ACP (message broker) state for the host. It connects through the
 * injected client and can register subscriptions for a fixed set of backend paths, re-raising
 * their notifications as events. License, user, app-instance and event calls are handed to static
 * resource helpers. Scan and repair services report when they start and finish. For each kind, a
 * lock-guarded batch of active services is kept; when the last one finishes, their sizes are
 * summed, compared in MiB with the MinSizeOfJunk setting, and a status call is scheduled on a
 * background task, but only if the client is connected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.Acp;
using Dalrotia.SystemSpeedup.Core.Host.Services.Acp;
using Dalrotia.SystemSpeedup.Core.Common.Library.Extensions;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces.Extensions;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Exception.Base;
using Dalrotia.SystemSpeedup.UI.Resources;
using Microsoft.Practices.Unity;
using ServiceStack.Text;

#pragma warning disable SA1633 // File must have header

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
  public class AcpService : IAcpService
  {
    /// <summary>
    /// Start notifications counted for the current scan batch. The first increment schedules the
    /// pending status, and dropping to zero or below closes the batch.
    /// </summary>
    private int _scannerCount;
    private int _repairCount;

    /// <summary>
    /// Distinct scanners in the current batch. The list is also the lock for _scannerCount and is
    /// cleared only when the batch closes, so finished scanners still count toward the batch total.
    /// </summary>
    private readonly List<IScannerServiceBase> _scannerServices = new List<IScannerServiceBase>();
    private readonly List<IRepairServiceBase> _repairServices = new List<IRepairServiceBase>();

    /// <summary>
    /// Raised from subscription callbacks with the notification verb and path both lowercased.
    /// </summary>
    public event AcpSubscriptionNotification SubscriptionNotification;

    /// <summary>
    /// Raised only after Connect succeeds, and after subscriptions, if requested, have been
    /// attempted.
    /// </summary>
    public event AcpServiceConnected Connected;

    [Dependency]
    public IUnityContainer Container { get; set; }

    [Dependency]
    public IAcpClient AcpClient { get; set; }

    /// <summary>
    /// Registers each path on the "backend" host. A registration that returns false is logged and
    /// the loop moves on, but an exception skips every remaining path, because the try surrounds
    /// the whole loop.
    /// </summary>
    private void SubscribeToNotifications(string[] pathes)
    {
      try
      {
        foreach (var path in pathes)
        {
          Log.Verbose(LogModule.UPTimeService, "Subscribing to ACP notification: " + path);
#pragma warning disable SA1313 // Parameter names must begin with lower-case letter
          if (!AcpClient.ResourceHandler().RegisterSubscription(new Dalrotia.Acp.ResourceLocation { Host = "backend", Path = path }, notification => { SubscriptionNotification?.Invoke(this, notification.Verb.ToString().ToLower(), notification.Path.ToLower()); }))
#pragma warning restore SA1313 // Parameter names must begin with lower-case letter
          {
            Log.Warning(LogModule.UPTimeService, "Unable to subscribe to ACP notification: " + path);
          }
        }
      }
      catch (System.Exception e)
      {
        Log.Error(LogModule.UPTimeService, "Unknown error while subscribing to ACP notifications: " + e.Message);
      }
    }

    /// <summary>
    /// A failed connection only logs a warning: no subscriptions are made and Connected is not
    /// raised.
    /// </summary>
    private void InitConnection(string messageBrokerName, int delay, Boolean subscribeToNotifications)
    {
      if (AcpClient.Connect(messageBrokerName, delay))
      {
        Log.Verbose(LogModule.UPTimeService, "Connected to ACP host");

        if (subscribeToNotifications)
        {
          SubscribeToNotifications(new[] { "/v2/users", "/v2/licenses", "/v2/devices", "/v2/app-instances" });
        }

        Connected?.Invoke(this);
      }
      else
      {
        Log.Warning(LogModule.UPTimeService, "Unable to connect to ACP host");
      }
    }

    /// <summary>
    /// A positive delay runs the connection on a background task that the client's connect token
    /// can cancel; otherwise the connection runs inline with a delay of 0. The method returns true
    /// either way, so callers learn the outcome through Connected or Initialized(), not from this
    /// value.
    /// </summary>
    public bool Init(string messageBrokerName, int delay, bool subscribeToNotifications)
    {
      if (delay > 0)
      {
        TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () => { InitConnection(messageBrokerName, delay, subscribeToNotifications); }, AcpClient.ConnectCancellationToken().Token);
      }
      else
      {
        InitConnection(messageBrokerName, 0, subscribeToNotifications);
      }

      return true;
    }

    public bool Initialized()
    {
      return AcpClient.Initialized();
    }

    /// <summary>
    /// Reads a numeric value from the SystemCare settings section. The default string is converted
    /// instead when the settings service isn't registered, when GetValue returns null, or when
    /// anything throws, including a value that is not numeric.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "settings", Justification = "Work in progress.")]
    private uint ReadSetting(string key, string @default)
    {
      try
      {
        if (Container.IsRegistered<ISettingsServiceHost>())
        {
          var settings = Container.Resolve<ISettingsServiceHost>();
          var rMessage = settings.GetValue(new SettingsGetArgs { Section = "SystemCare", Key = key, Default = @default });
          if (rMessage != null)
          {
            return Convert.ToUInt32(rMessage.Value);
          }
        }
      }
      catch (System.Exception)
      {
        return Convert.ToUInt32(@default);
      }

      return Convert.ToUInt32(@default);
    }

    private JsonObject GetOpenProcessAsJsonObject(string arguments)
    {
      var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
      var doc = new SingleResourceDocument<WindowsProcesses>
      {
        Data = new Resource<WindowsProcesses>
        {
          Type = typeof(WindowsProcesses).GetAcpTypeName(),
#pragma warning disable SA1313 // Parameter names must begin with lower-case letter
          Attributes = new WindowsProcesses { FilePath = Path.Combine(path, "Dalrotia.SystemSpeedup.UI.Application.exe"), Arguments = arguments }
#pragma warning restore SA1313 // Parameter names must begin with lower-case letter
        }
      };
      return JsonObject.Parse(JsonSerializer.SerializeToString(doc));
    }

    public void Stop()
    {
      AcpClient.Disconnect();
    }

    public void UpdateStatus(string status, string statusText, bool timestamp = true)
    {
    }

    void UpdateStatus(AcpStatusText status)
    {
    }

    public void AddStatus(string status, StatusTexts statusText, bool timestamp = true, long value = 0)
    {
    }

    public void NotifyScanStarted(IScannerServiceBase service)
    {
      // The scanner list is the lock, so start and finish calls from different threads see a
      // consistent count and membership.
      lock (_scannerServices)
      {
        if (!_scannerServices.Contains(service))
        {
          _scannerServices.Add(service);
          _scannerCount++;
          // Only the first service of a batch schedules the pending-scan status; later starters
          // just join the batch.
          if ((_scannerCount == 1) && AcpClient.Connected())
          {
            TaskFactory.Start("ACP-OnScannerServiceStarted", () => { AddStatus("ok", StatusTexts.PendingScanning); });
          }
        }
      }
    }

    public void NotifyScanFinished(IScannerServiceBase service)
    {
      lock (_scannerServices)
      {
        if (_scannerServices.Contains(service))
        {
          // Each finish call for a listed service decrements the count. Services are not removed
          // one by one, so the total below covers every scanner that joined the batch.
          if (--_scannerCount <= 0)
          {
            if (AcpClient.Connected())
            {
              long space = 0;
              foreach (var service_ in _scannerServices)
              {
                var pStatistics = service_.GetStatistics();
                // Missing statistics, or statistics whose Response is the enum's default value,
                // add nothing to the total.
                if ((pStatistics != null) && (pStatistics.Response != default(EResponse)))
                {
                  space += pStatistics.TotalFoundSize;
                }
              }

              // Integer division turns bytes into whole MiB before the comparison with
              // MinSizeOfJunk (default 200). For example, 262144000 bytes is 250 MiB, so
              // junk-found is scheduled with the byte total; 104857600 bytes is 100 MiB, so the
              // clean status is scheduled.
              if ((ReadSetting("MinSizeOfJunk", "200") <= (space / (1024 * 1024))))
              {
                TaskFactory.Start("ACP-OnScannerServiceFinished", () => { AddStatus("ok", StatusTexts.ScanningFinishedJunkFoundNeedCleanup, true, space); });
              }
              else
              {
                TaskFactory.Start("ACP-OnScannerServiceFinished", () => { AddStatus("ok", StatusTexts.ScanningFinishedSystemClean); });
              }
            }

            // The batch resets whether or not the client was connected, so the next start
            // notification begins a fresh count.
            _scannerCount = 0;
            _scannerServices.Clear();
          }
        }
      }
    }

    public void NotifyRepairStarted(IRepairServiceBase service)
    {
      lock (_repairServices)
      {
        if (!_repairServices.Contains(service))
        {
          _repairServices.Add(service);
          _repairCount++;
          // Repair batches follow the same rules as scans, under their own lock.
          if ((_repairCount == 1) && AcpClient.Connected())
          {
            TaskFactory.Start("ACP-OnRepairServiceStarted", () => { AddStatus("ok", StatusTexts.PendingCleanup); });
          }
        }
      }
    }

    public void NotifyRepairFinished(IRepairServiceBase service)
    {
      lock (_repairServices)
      {
        if (_repairServices.Contains(service))
        {
          if (--_repairCount <= 0)
          {
            if (AcpClient.Connected())
            {
              long space = 0;
              foreach (var service_ in _repairServices)
              {
                var pStatus = service_.GetStatus();
                if ((pStatus != null) && (pStatus.Response != default(EResponse)))
                {
                  // The repair total uses each service's checked repair size, not a scan
                  // statistic.
                  space += pStatus.CheckedRepairSize;
                }
              }

              if ((ReadSetting("MinSizeOfJunk", "200") <= (space / (1024 * 1024))))
              {
                TaskFactory.Start("ACP-OnRepairServiceFinished", () => { AddStatus("ok", StatusTexts.RepairTaskFinished, true, space); });
              }
              else
              {
                // Below the threshold, the value passed is 0 rather than the actual sum.
                TaskFactory.Start("ACP-OnRepairServiceFinished", () => { AddStatus("ok", StatusTexts.RepairFinishedNoJunk, true, 0); });
              }
            }

            _repairCount = 0;
            _repairServices.Clear();
          }
        }
      }
    }

    /// <summary>
    /// A null result from the resource is passed through as null; otherwise each entry's fields are
    /// copied into the host's own license type.
    /// </summary>
    public List<AcpLicense> GetLicenses(string appId)
    {
      var licenses = LicensesResource.GetLicenses(AcpClient, appId);
      if (licenses == null)
      {
        return null;
      }

      return licenses.Select(entry => new AcpLicense
      {
#pragma warning disable SA1313 // Parameter names must begin with lower-case letter
        Id = entry.Id,
        AppId = entry.AppId,
        Key = entry.Key,
        Type = entry.Type,
        DeviceLimit = entry.DeviceLimit,
        Runtime = entry.Runtime,
        RuntimeUnit = entry.RuntimeUnit,
        ExpirationDate = entry.ExpirationDate,
        Subscription = entry.Subscription,
        SubscriptionType = entry.SubscriptionType,
        IsBetaOtc = entry.IsBetaOtc,
        Expired = entry.Expired
#pragma warning restore SA1313 // Parameter names must begin with lower-case letter
      }).ToList();
    }

    /// <summary>
    /// Copies only the name, email and language of the logged-in user.
    /// </summary>
    public AcpUser GetAuthenticatedUser()
    {
      var info = MeResource.GetLoggedInUserInfo(AcpClient);
      return new AcpUser
      {
#pragma warning disable SA1313 // Parameter names must begin with lower-case letter
        FirstName = info.FirstName,
        LastName = info.LastName,
        Email = info.Email,
        Language = info.Language
#pragma warning restore SA1313 // Parameter names must begin with lower-case letter
      };
    }

    /// <summary>
    /// These three calls pass the injected client to static resource helpers and return the
    /// helper's result unchanged.
    /// </summary>
    public bool UpdateAppInstances(string appId, object payload)
    {
      return AppInstancesResource.UpdateAppInstances(AcpClient, appId, payload);
    }

    public bool SendDeviceEvent(string eventType, string payload)
    {
      return DeviceResource.SendDeviceEvent(AcpClient, eventType, payload);
    }

    public bool SendAppEvent(string eventType, string eventName = null, IDictionary<string, object> parameters = null)
    {
      return DeviceResource.SendAppEvent(AcpClient, eventType, eventName, parameters);
    }
  }
}
