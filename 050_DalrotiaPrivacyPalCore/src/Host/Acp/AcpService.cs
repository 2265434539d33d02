/*
 * Wraps an injected ACP client to connect the app to a message broker, relay backend notifications
 * as lower-cased verb and path strings, post status text, and read licenses and the signed-in user
 * as plain local types. Init runs InitConnection either inline or as a background task. Only after
 * a successful Connect does InitConnection subscribe to the four /v2 resources, register quick
 * actions and raise Connected. Status posts are dropped while the client is not connected, and
 * every public member goes through AcpClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.CommonUtils.Acp;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Host.Acp
{
    /// <summary>
    /// Raised with the service as sender once InitConnection has connected, subscribed and
    /// registered quick actions.
    /// </summary>
    public delegate void AcpServiceConnected(object sender);

    /// <summary>
    /// Carries a notification's verb and path, both lower-cased by the handler before the event is
    /// raised.
    /// </summary>
    public delegate void AcpSubscriptionNotification(object sender, string verb, string path);

    public class AcpService : IAcpService
    {
        /// <summary>
        /// Stays null until the first successful connection, when InitQuickActions creates it.
        /// </summary>
        List<AppQuickAction> _quickActions;

        #region Dependency Injection

        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Filled by Unity property injection through the Dependency attribute, and must be set
        /// before Init is called.
        /// </summary>
        [Dependency]
        public IAcpClient AcpClient { get; set; }

        #endregion

        #region IAcpService

        /// <summary>
        /// Returns true whatever happens to the connection; callers learn the outcome from
        /// Initialized or the Connected event. With a positive delay the connection runs through
        /// TaskFactory.Start with the client's connect cancellation token, otherwise it runs inline
        /// with a delay of 0, so a negative delay is treated as none.
        /// </summary>
        public bool Init(string messageBrokerName, int delay, bool subscribeToNotifications)
        {
            if (delay > 0)
            {
                // The task is named after this method through reflection, so it carries the name
                // Init.
                TaskFactory.Start(System.Reflection.MethodInfo.GetCurrentMethod().Name,
                                  () => InitConnection(messageBrokerName, delay, subscribeToNotifications),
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
        /// Disconnects the client; registered subscriptions and handlers are not removed here.
        /// </summary>
        public void Stop()
        {
            AcpClient.Disconnect();
        }

        /// <summary>
        /// Drops the status silently when the client is not connected, and logs rather than throws
        /// any error, so posting a status does not break the caller.
        /// </summary>
        public void AddStatus(string status, string statusText, bool timestamp = true)
        {
            try
            {
                if (!AcpClient.Connected())
                    return;
                UpdateStatus(status, statusText, timestamp);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Acp, @"Error adding status message to connect: " + e.Message);
            }
        }

        public event AcpSubscriptionNotification SubscriptionNotification;

        public event AcpServiceConnected Connected;

        /// <summary>
        /// Copies each license entry field by field into a new AcpLicense, so callers never handle
        /// the ACP library's resource type; no entries gives an empty list.
        /// </summary>
        public List<AcpLicense> GetLicenses(string appId)
        {
            return
                LicensesResource.GetLicenses(AcpClient, appId)
                    .Select(entry => new AcpLicense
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
                                             Expired = entry.Expired
                                         })
                    .ToList();
        }

        /// <summary>
        /// Copies only first name, last name, email and language from the logged-in user info.
        /// </summary>
        public AcpUser GetAuthenticatedUser()
        {
            var user = MeResource.GetLoggedInUserInfo(AcpClient);
            var info = new AcpUser
                           {
                               FirstName = user.FirstName,
                               LastName = user.LastName,
                               Email = user.Email,
                               Language = user.Language
                           };
            return info;
        }

        public bool UpdateAppInstances(string appId, object payload)
        {
            return ResourceAppInstances.UpdateAppInstances(AcpClient, appId, payload);
        }

        public bool SendDeviceEvent(string eventType, string payload)
        {
            return DeviceResource.SendDeviceEvent(AcpClient, eventType, payload);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Registers one handler per path on the host named backend. A refused registration logs a
        /// warning and moves on to the next path, but an exception ends the loop and skips the
        /// remaining paths.
        /// </summary>
        void SubscribeToNotifications(string[] pathes)
        {
            try
            {
                foreach (string path in pathes)
                {
                    //skipping HasSubscription check -> another module has already subscribed for this resource

                    Log.Verbose(LogModule.ComponentsBase,
                                @"Subscribing to ACP notification: " + path);

                    var acpPath = new ResourceLocation {Host = "backend", Path = path};
                    NotificationHandler onNotification =
                        notification =>
                            {
                                // The event is read when each notification arrives, not at
                                // registration, so handlers attached after connecting still
                                // receive it. A notification for path /v2/Licenses reaches them as
                                // /v2/licenses.
                                if (SubscriptionNotification != null)
                                {
                                    SubscriptionNotification(this, notification.Verb.ToString().ToLower(),
                                                             notification.Path.ToLower());
                                }
                            };

                    if (!AcpClient.ResourceHandler().RegisterSubscription(acpPath, onNotification))
                    {
                        Log.Warning(LogModule.ComponentsBase,
                                    @"Unable to subscribe to ACP notification: " +
                                    path);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ComponentsBase,
                          @"Unknown error while subscribing to ACP notifications: " +
                          e.Message);
            }
        }

        /// <summary>
        /// Replaces any earlier list with a new empty one on each successful connection, so actions
        /// from a previous connection are not added a second time.
        /// </summary>
        void InitQuickActions()
        {
            _quickActions = new List<AppQuickAction>();
        }

        /// <summary>
        /// Estabish connection to the message bus
        /// </summary>
        /// <param name="messageBrokerName">message broker name</param>
        /// <param name="delay">bus connection delay (in milliseconds)</param>
        /// <param name="subscribeToNotifications">subscribe to notifications</param>
        void InitConnection(string messageBrokerName, int delay, bool subscribeToNotifications)
        {
            // On success the steps run in this order so that Connected is raised only after
            // subscriptions and quick actions are in place; on failure only a warning is logged
            // and Connected is not raised.
            if (AcpClient.Connect(messageBrokerName, delay))
            {
                Log.Verbose(LogModule.ComponentsBase, "Connected to ACP host");

                if (subscribeToNotifications)
                {
                    SubscribeToNotifications(new[]
                                                 {
                                                     @"/v2/users",
                                                     @"/v2/licenses",
                                                     @"/v2/devices",
                                                     @"/v2/app-instances"
                                                 });
                }

                //we already have a connection, subscribe for actions
                InitQuickActions();
                QuickActionHandler quickActionHandler = AcpClient.ResourceHandler().QuickActionHandler;
                foreach (AppQuickAction quickAction in _quickActions)
                    quickActionHandler.Add(quickAction);

                if (Connected != null)
                    Connected(this); //signal the ACP host service that we are connected
            }
            else
            {
                Log.Warning(LogModule.ComponentsBase,
                            "Unable to connect to ACP host");
            }
        }

        /// <summary>
        /// Posts nothing when CheckConnection fails. With timestamp set, the text is prefixed by
        /// the current time in the launcher culture's short time pattern, so the text Scanning at
        /// 2:05 PM in an en-US culture becomes 2:05 PM: Scanning.
        /// </summary>
        void UpdateStatus(string status, string statusText, bool timestamp = true)
        {
            if (AcpClient.CheckConnection())
            {
                if (timestamp)
                {
                    AcpClient.ResourceHandler().AppStatusRepository.Update(status,
                                                                           String.Format(@"{0}: {1}",
                                                                                         DateTime.Now.ToString("t",
                                                                                                               AcpClient
                                                                                                                   .LauncherCulture
                                                                                                                   ()),
                                                                                         statusText));
                }
                else
                {
                    AcpClient.ResourceHandler().AppStatusRepository.Update(status, statusText);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Plain field copy of an ACP license, filled by GetLicenses.
    /// </summary>
    public class AcpLicense
    {
        public string Id;
        public string AppId;
        public string Key;
        public string Type;
        public int DeviceLimit;
        public int Runtime;
        public string RuntimeUnit;
        public DateTime ExpirationDate;
        public int Subscription;
        public string SubscriptionType;
        public bool IsBetaOtc;
        public bool Expired;
    }

    /// <summary>
    /// Plain field copy of the signed-in user, filled by GetAuthenticatedUser.
    /// </summary>
    public class AcpUser
    {
        public string FirstName;
        public string LastName;
        public string Email;
        public string Language;
    }
}
