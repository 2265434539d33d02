/*
 * Serves the launcher's /apps resource as read-only AppInformation records, built from the service
 * models that IServiceModelListStorage holds for one user SID. The constructor subscribes to the
 * storage's create, remove, update and dictionary-changed events and registers the repository with
 * the global provider. Each event, and each later CurrentStatus change on a created model,
 * rebuilds the whole filtered list for the affected user and sends it as one collection
 * notification. Add, Update and Delete only log a warning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceModel = Dalrotia.OE.WinCore.Interface.ServiceModel;

namespace Dalrotia.OE.ServiceHost.AcpMessageProvider
{
    [Export(typeof(IResourceRepository<AppInformation>))]
    public class ServiceModelListRepository : IResourceRepository<AppInformation>
    {
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly ISessionManager sessionManager;

        [ImportingConstructor]
        public ServiceModelListRepository(
            IGlobalResourceProvider globalResourceProvider,
            IServiceModelListStorage serviceModelListStorage,
            ISessionManager sessionManager
            )
        {
            this.globalResourceProvider = globalResourceProvider;
            this.serviceModelListStorage = serviceModelListStorage;
            this.sessionManager = sessionManager;
            serviceModelListStorage.ServiceModelCreated += ServiceModelCreated;
            serviceModelListStorage.ServiceModelRemoved += ServiceModelRemoved;
            serviceModelListStorage.ServiceModelUpdated += ServiceModelChanged;
            serviceModelListStorage.ServiceModelDictionaryChanged += ServiceModelDictionaryChanged;
            // Because registration runs in the constructor, the repository is reachable through
            // the broker under host launcher and path /apps as soon as it is constructed.
            RegisterResourceRepository();
        }

        public string Add(AppInformation resource)
        {
            LoggerFacade.GetCurrentClassLogger().Warn("Not possible to add service. It is not implemented");
            return string.Empty;
        }

        public List<AcpMessageData<AppInformation>> Get(string id)
        {
            var dictionary = serviceModelListStorage.GetServiceModelDictionary(id);
            // A model is listed when it is Visible, or when it is VisibleInUpdateMode and its
            // CurrentStatus is Active. A VisibleInUpdateMode model that is deploying or inactive
            // is left out. Each entry uses the dictionary key as its Id.
            return (from kv in dictionary
                    where kv.Value.Visible == (int) ServiceModel.ServiceVisibility.Visible ||
                          (kv.Value.Visible == (int) ServiceModel.ServiceVisibility.VisibleInUpdateMode &&
                           kv.Value.CurrentStatus == ServiceModel.Status.Active)
                    select new AcpMessageData<AppInformation>
                    {
                        Id = kv.Key,
                        Type = "appInfo",
                        Attributes = CreateAppInformation(kv.Value)
                    }).ToList();
        }

        public List<AcpMessageData<AppInformation>> GetAll()
        {
            // Uses the UserSid of the session that is active at call time, so the result changes
            // when the active session changes.
            return Get(sessionManager.GetActiveSession().UserSid);
        }

        public bool Update(string resourceId, AppInformation resource)
        {
            LoggerFacade.GetCurrentClassLogger().Warn("Not possible to update service. It is not implemented");
            return false;
        }

        public bool Delete(string resourceId)
        {
            LoggerFacade.GetCurrentClassLogger().Warn("Not possible to delete service. It is not implemented");
            return false;
        }

        private void RegisterResourceRepository()
        {
            var resourceLocations = new List<ResourceLocation> {
                new ResourceLocation{ Host = "launcher", Path = "/apps" }       
            };

            globalResourceProvider.RegisterResourceRepository(this, resourceLocations);
        }

        private void ServiceModelChanged(object sender, ServiceModelCreatedEventArgs e)
        {
            DispatchActualServiceModelList(e.UserSid);
        }

        private void ServiceModelRemoved(object sender, ServiceModelRemovedEventArgs e)
        {
            DispatchActualServiceModelList(e.UserSid);
        }

        /// <summary>
        /// Subscribing to the new model's PropertyChanged makes later status changes, such as
        /// deploying turning active, republish the list for the UserSid captured from this event.
        /// The cast throws InvalidCastException if the model is not a PropertyChangedNotifier.
        /// </summary>
        private void ServiceModelCreated(object sender, ServiceModelCreatedEventArgs e)
        {
            ((PropertyChangedNotifier)(e.ServiceModel)).PropertyChanged += (o, args) =>
            {
                    // Lowercasing makes the name match case-insensitive, so only CurrentStatus
                    // changes trigger a redispatch.
                    if (args.PropertyName.ToLower().Equals("currentstatus"))
                    {
                        DispatchActualServiceModelList(e.UserSid);
                    }
            };
                
            DispatchActualServiceModelList(e.UserSid);
        }

        
        private void ServiceModelDictionaryChanged(object sender, EventArgs eventArgs)
        {
            // Plain EventArgs carry no user SID, so the active session's list is sent.
            DispatchActualServiceModelList(sessionManager.GetActiveSession().UserSid);
        }

        private void DispatchActualServiceModelList(string userSid)
        {
            // The full current list is sent rather than a delta; for userSid "abc" the
            // notification targets "/apps/abc" on host "launcher".
            var notification = Notification.CreateCollection(
                "/apps/" + userSid,
                "launcher",
                Get(userSid)
                );

            globalResourceProvider.DispatchNotification(notification);
        }

        private AppInformation CreateAppInformation(ServiceModel serviceModel)
        {
            var appInformation = new AppInformation
            {
                Order = serviceModel.Order,
                DisplayText = serviceModel.ServiceName,
                State = GetStateValue(serviceModel)
            };

            // A model without an icon leaves Icon null in the serialized data.
            if (serviceModel.Icon != null)
            {
                appInformation.Icon = serviceModel.Icon.Name;
            }

            return appInformation;
        }

        private string GetStateValue(ServiceModel serviceModel)
        {
            // Only Active and InActive have their own strings; every other status is reported as
            // "deploying".
            switch (serviceModel.CurrentStatus)
            {
                case ServiceModel.Status.Active:
                    return "active";
                case ServiceModel.Status.InActive:
                    return "inactive";
                default:
                    return "deploying";
            }
        }
    }
}
