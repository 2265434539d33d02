/*
 * Manages the ACP client connection and service status for the host. It connects to a message
 * broker, either inline or on a background task. After connecting it can subscribe to backend
 * resource paths and relay each notification through SubscriptionNotification, then raise
 * Connected. The scanner and repair services report their start and finish here. The first start
 * of a batch and the last finish each schedule an AddStatus call, and the finish call sums the
 * sizes found and compares them with a settings threshold. License, user, app-instance and device
 * requests are forwarded to static resource helpers with the injected AcpClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Common.Library.Acp;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Dalrotia.Acp;
using ResourceLocation = Dalrotia.Acp.ResourceLocation;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using ServiceStack.Text;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class AcpService : IAcpService
    {
        #region Private fields

        /// <summary>
        /// Scanner services in the current batch. This list is also the lock object for every read
        /// and write of _scannerServices and _scannerCount. A finished scanner stays in the list
        /// until the whole batch ends, so the final size sum includes every scanner of the batch.
        /// </summary>
        private readonly List<IScannerServiceBase> _scannerServices = new List<IScannerServiceBase>();
        /// <summary>
        /// Repair services in the current batch, used the same way as _scannerServices and locked
        /// on itself.
        /// </summary>
        private readonly List<IRepairServiceBase> _repairServices = new List<IRepairServiceBase>();

        /// <summary>
        /// Number of scanners still running. It rises on each first add and falls on each finish.
        /// Because finished entries stay listed, it can be lower than the list's count. Example: A
        /// and B start (count 2), then A finishes (count 1, list still A and B).
        /// </summary>
        private int _scannerCount;
        private int _repairCount;

        #endregion

        #region Private methods

        /// <summary>
        /// Registers one subscription per path on host "backend". A failed registration is logged
        /// and the loop moves on. An exception stops the remaining paths and is only logged, so the
        /// caller still goes on to raise Connected.
        /// </summary>
        private void SubscribeToNotifications(string[] pathes)
        {

            try
            {
                foreach (var path in pathes)
                {
                    Log.Verbose(LogModule.Acp, "Subscribing to ACP notification: " + path);
                    var success = AcpClient.ResourceHandler().RegisterSubscription(new ResourceLocation
                    {
                        Host = "backend",
                        Path = path
                    },
                    notification =>
                    {
                        if (SubscriptionNotification != null)
                        {
                            // Verb and path are lowercased before the event is raised, so handlers
                            // can compare them against lowercase literals.
                            SubscriptionNotification(this, notification.Verb.ToString().ToLower(), notification.Path.ToLower());
                        }
                    });

                    if (!success)
                    {
                        Log.Warning(LogModule.Acp, "Unable to subscribe to ACP notification: " + path);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.Acp, "Unknown error while subscribing to ACP notifications: " + ex.Message);
            }
        }

        /// <summary>
        /// A failed Connect is only logged and is not retried here. Connected is raised only on
        /// success, after the subscriptions have been attempted.
        /// </summary>
        private void InitConnection(string messageBrokerName, int delay, bool subscribeToNotifications)
        {
            if (AcpClient.Connect(messageBrokerName, delay))
            {
                Log.Verbose(LogModule.Acp, "Connected to ACP host");
                if (subscribeToNotifications)
                {
                    SubscribeToNotifications(new[]
                    {
                        "/v2/users",
                        "/v2/licenses",
                        "/v2/devices",
                        "/v2/app-instances",
                    });
                }
                if (Connected != null)
                {
                    Connected(this);
                }
            }
            else
            {
                Log.Warning(LogModule.Acp, "Unable to connect to ACP host");
            }
        }
        #endregion

        #region IAcpService

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IAcpClient AcpClient { get; set; }

        /// <summary>
        /// With a positive delay, the connect runs on a background task that the client's connect
        /// cancellation token can cancel, and the method returns at once. A zero or negative delay
        /// connects inline with delay 0. The return value is true in both cases, so it does not
        /// report whether the connection succeeded.
        /// </summary>
        public bool Init(string messageBrokerName, int delay, bool subscribeToNotifications)
        {
            if (delay > 0)
            {
                TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                {
                    InitConnection(messageBrokerName, delay, subscribeToNotifications);
                },
                    AcpClient.ConnectCancellationToken().Token);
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
        /// Reads an unsigned setting from section "SystemCare" when a settings service is
        /// registered. The default is used when no such service is registered, or when reading or
        /// converting the setting throws, for example on a non-numeric value. The default's own
        /// conversion is not guarded, so it must be a valid unsigned number.
        /// </summary>
        private uint ReadSetting(string key, string @default)
        {
            try
            {
                if (Container.IsRegistered<ISettingsServiceHost>())
                {
                    var service = Container.Resolve<ISettingsServiceHost>();

                    var settings = service.GetValue(new SettingsGetArgs
                    {
                        Section = "SystemCare",
                        Key = key,
                        Default = @default
                    });

                    return Convert.ToUInt32(settings.Value);
                }
            }
            catch (System.Exception)
            {
                return Convert.ToUInt32(@default);
            }
            return Convert.ToUInt32(@default);
        }

        /// <summary>
        /// Builds a JSON:API single-resource document for the UI application executable in this
        /// assembly's directory, with the given arguments. It is serialized to text and parsed back
        /// into a JsonObject.
        /// </summary>
        private JsonObject GetOpenProcessAsJsonObject(string arguments)
        {
            // The currently running binary should be on the same place as the Dalrotia.Optimizer.UI.Application
            string currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
            var paym = new SingleResourceDocument<WindowsProcesses>
            {
                Data = new Resource<WindowsProcesses>
                {
                    Type = typeof(WindowsProcesses).GetAcpTypeName(),
                    Attributes = new WindowsProcesses
                    {
                        FilePath = Path.Combine(currentDir, "Dalrotia.Optimizer.UI.Application.exe"),
                        Arguments = arguments
                    }
                }
            };
            var payload = JsonObject.Parse(JsonSerializer.SerializeToString(paym));
            return payload;
        }

        public void Stop()
        {
            AcpClient.Disconnect();
           
        }

        public void UpdateStatus(string status, string statusText, bool timestamp = true)
        {
        }

        private void UpdateStatus(AcpStatusText status)
        {
        }

        public void AddStatus(string status, StatusTexts statusText, bool timestamp = true, long value = 0)
        {
        }
            
        /// <summary>
        /// Adds a service only once. Only the first scanner of a batch schedules the StartScanning
        /// status, and only while the client is connected. The status call runs on a task, so it
        /// does not hold the lock.
        /// </summary>
        public void NotifyScanStarted(IScannerServiceBase service)
        {
            lock (_scannerServices)
            {
                if (!_scannerServices.Contains(service))
                {
                    _scannerServices.Add(service);
                    ++_scannerCount;
                    if (_scannerCount == 1 && AcpClient.Connected())
                    {
                        TaskFactory.Start("ACP-OnScannerServiceStarted", () =>
                        {
                            AddStatus("ok", StatusTexts.StartScanning);
                        });
                    }
                }
            }
        }
    
        /// <summary>
        /// Ignores services that are not in the batch. When the count reaches zero, it adds
        /// TotalFoundSize from every listed scanner, skipping null or Error statistics. It then
        /// compares whole MiB against MinSizeOfJunk (default 200). Example: 314572800 bytes divided
        /// by 1048576 gives 300 MiB, which is at least 200, so JunkFilesFound is reported with the
        /// byte total. Integer division cuts off the remainder, so 200 MiB minus one byte counts as
        /// 199.
        /// </summary>
        public void NotifyScanFinished(IScannerServiceBase service)
        {
             lock (_scannerServices)
             {
                if (_scannerServices.Contains(service))
                {
                    if (--_scannerCount <= 0)
                    {
                        if (AcpClient.Connected())
                        {
                            long space = 0;
                            foreach (var scanner in _scannerServices)
                            {
                                var status = scanner.GetStatistics();
                                if (status != null && status.Response != EResponse.Error)
                                {
                                    space += status.TotalFoundSize;
                                }
                            }

                            var junkMBLimit = ReadSetting("MinSizeOfJunk", "200");
                            if (junkMBLimit <= space / (1024 * 1024))
                            {
                                TaskFactory.Start("ACP-OnScannerServiceFinished", () =>
                                {
                                    AddStatus("ok", StatusTexts.JunkFilesFound, true, space);
                                });
                            }
                            else
                            {
                                TaskFactory.Start("ACP-OnScannerServiceFinished", () =>
                                {
                                    AddStatus("ok", StatusTexts.ScanFinishedNoJunkFilesFound); 
                                });
                            }

                        }
                        // The batch is reset even when the client is disconnected, so the next
                        // start opens a fresh batch and reports again.
                        _scannerCount = 0;
                        _scannerServices.Clear();
                    }
                }
            } 
        }

        /// <summary>
        /// Same batch logic as NotifyScanStarted, for repair services, reporting StartCleaning.
        /// </summary>
        public void NotifyRepairStarted(IRepairServiceBase service)
        {
            lock (_repairServices)
            {
                if (!_repairServices.Contains(service))
                {
                    _repairServices.Add(service);
                    ++_repairCount;
                    if (_repairCount == 1 && AcpClient.Connected())
                    {
                        TaskFactory.Start("ACP-OnRepairServiceStarted", () =>
                        {
                            AddStatus("ok", StatusTexts.StartCleaning);
                        });
                    }
                }
            } 
        }

        /// <summary>
        /// Mirrors NotifyScanFinished for repairs. It sums CheckedRepairSize against the same
        /// MinSizeOfJunk threshold and reports RepairFinished or RepairFinishedNoFilesDeleted.
        /// </summary>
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
                            foreach (var repair in _repairServices)
                            {
                                var status = repair.GetStatus();
                                if (status != null && status.Response != EResponse.Error)
                                {
                                    space += status.CheckedRepairSize;
                                }
                            }

                            var junkMBLimit = ReadSetting("MinSizeOfJunk", "200");
                            if (junkMBLimit <= space / (1024 * 1024))
                            {
                                TaskFactory.Start("ACP-OnRepairServiceFinished", () =>
                                {
                                    AddStatus("ok", StatusTexts.RepairFinished, true, space);
                                });
                            }
                            else
                            {
                                TaskFactory.Start("ACP-OnRepairServiceFinished", () =>
                                {
                                    AddStatus("ok", StatusTexts.RepairFinishedNoFilesDeleted);
                                });
                            }
                        }
                        _repairCount = 0;
                        _repairServices.Clear();
                    }
                }
            }
        }

        public List<AcpLicense> GetLicenses(string appId)
        {
            // A null result from the helper is passed through as null rather than as an empty
            // list.
            var licenses = LicensesResource.GetLicenses(AcpClient, appId);
            if (licenses == null)
            {
                return null;
            }

            // Copies each license field by field into the host's AcpLicense type.
            return licenses.Select(entry => new AcpLicense
            {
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
                Expired = entry.Expired,
            }).ToList();
        }
        
        /// <summary>
        /// Copies only the name, email and language of the logged-in user into an AcpUser.
        /// </summary>
        public AcpUser GetAuthenticatedUser()
        {
            var user = MeResource.GetLoggedInUserInfo(AcpClient);
            return new AcpUser
            {
                FirstName = user.FirstName,
                LastName = user.LastName,
                Email = user.Email,
                Language = user.Language,
            };
        }

        /// <summary>
        /// Passes the helper's success flag straight through.
        /// </summary>
        public bool UpdateAppInstances(string appId, object payload)
        {
            return AppInstancesResource.UpdateAppInstances(AcpClient, appId, payload);
        }

        /// <summary>
        /// Passes the helper's success flag straight through.
        /// </summary>
        public bool SendDeviceEvent(string eventType, string payload)
        {
            return DeviceResource.SendDeviceEvent(AcpClient, eventType, payload);
        }

        /// <summary>
        /// Raised from the subscription callback, on whatever thread the client uses to deliver
        /// notifications.
        /// </summary>
        public event AcpSubscriptionNotification SubscriptionNotification;
        /// <summary>
        /// Raised after a successful connect. When Init was given a positive delay, this happens on
        /// the background task.
        /// </summary>
        public event AcpServiceConnected Connected;
        #endregion

    }
}
