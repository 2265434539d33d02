// The MiniGui window's view models (first commit lacks them); members are those the window,
// its views and the service connectors call.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
    /// <summary>One service tile: the service's model and whether the tile can be used.</summary>
    public class ServiceViewModel
    {
        /// <summary>
        /// Tiles start enabled, so a new service shows in the active view at once.
        /// </summary>
        public ServiceViewModel(ServiceModel serviceModel)
        {
            this.ServiceModel = serviceModel;
            this.Enabled = true;
        }

        public ServiceModel ServiceModel { get; set; }

        /// <summary>
        /// Read through the current model, so it follows every model replacement.
        /// </summary>
        public string ServiceIdentifier => this.ServiceModel.ServiceIdentifier;

        public bool Enabled { get; set; }
    }

    /// <summary>The tiles, kept in step with the service models the service host sends.</summary>
    public class ServiceViewModelList : IServiceModelList
    {
        /// <summary>
        /// Raised after a list update; ServicesStatus listens to it to recompute the notification.
        /// </summary>
        public event EventHandler<EventArgs> Updated;

        public ObservableCollection<ServiceViewModel> ServiceViewModels { get; } = new ObservableCollection<ServiceViewModel>();

        /// <summary>Adds new services, drops those no longer sent, and takes the others' models.</summary>
        public void UpdateServiceList(ServiceModelDictionary serviceModelDictionary)
        {
            // ToList copies the tiles to remove before the loop, since removing while enumerating
            // the collection itself would throw.
            foreach (var gone in this.ServiceViewModels.Where(s => !serviceModelDictionary.ContainsKey(s.ServiceIdentifier)).ToList())
            {
                this.ServiceViewModels.Remove(gone);
            }

            // Known services are replaced in place, keeping their position and Enabled flag, and
            // only new ones are appended in Order order; with tiles [A (order 2)] and incoming A
            // (2) and B (1), the result is [A, B], not re-sorted.
            foreach (var serviceModel in serviceModelDictionary.Values.OrderBy(s => s.Order))
            {
                if (!this.Replace(serviceModel))
                {
                    this.ServiceViewModels.Add(new ServiceViewModel(serviceModel));
                }
            }

            // Raised after every full update, even one that changed nothing.
            this.Updated.SafeInvoke(this, EventArgs.Empty);
        }

        public void UpdateServiceModel(ServiceModel serviceModel)
        {
            // Updated is raised only when the identifier matched an existing tile.
            if (this.Replace(serviceModel))
            {
                this.Updated.SafeInvoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Refreshes listed services only; unknown ones are ignored.</summary>
        public void UpdateServiceModelList(List<ServiceModel> serviceModels)
        {
            // ToList makes Replace run for every model before Contains looks for true; Contains on
            // the bare sequence would stop at the first match and leave later models unreplaced.
            // For [A, X, B] with X unknown, A and B are refreshed and Updated is raised once.
            if (serviceModels.Select(this.Replace).ToList().Contains(true))
            {
                this.Updated.SafeInvoke(this, EventArgs.Empty);
            }
        }

        private bool Replace(ServiceModel serviceModel)
        {
            // Matches on ServiceIdentifier and takes the first tile; only the model reference
            // changes, the tile object itself stays.
            var tile = this.ServiceViewModels.FirstOrDefault(s => s.ServiceIdentifier == serviceModel.ServiceIdentifier);
            if (tile == null)
            {
                return false;
            }

            tile.ServiceModel = serviceModel;
            return true;
        }
    }

    /// <summary>Whether the notification area shows a service's message ("ShowNotification") or not.</summary>
    public class NotificationViewModel
    {
        /// <summary>
        /// Holds one of two strings: ShowNotification, set by ServicesStatus, or HideNotification,
        /// set at start and when the area is closed.
        /// </summary>
        public string Status { get; set; } = "HideNotification";

        public ServiceModel ServiceModel { get; set; }
    }

    /// <summary>Picks the service whose status the user must act on and raises it for the notification area.</summary>
    public class ServicesStatus : IServicesStatus
    {
        private readonly IServiceModelList serviceModelList;

        public ServicesStatus(IServiceModelList serviceModelList)
        {
            this.serviceModelList = serviceModelList;
            // Each Updated from the list re-runs the selection, so the notification follows list
            // changes without polling.
            this.serviceModelList.Updated += (sender, args) => this.UpdateNotification();
        }

        public event EventHandler<ServiceStatusChangedExtendedEventArgs> ServiceStatusChangedExtended;

        public NotificationViewModel Notification { get; } = new NotificationViewModel();

        private void UpdateNotification()
        {
            // The first tile in list order whose model is InstallFailed or NeedReboot wins; a
            // later matching service is picked only once the earlier one no longer matches.
            var model = this.serviceModelList.ServiceViewModels.Select(s => s.ServiceModel).FirstOrDefault(
                m => m.CurrentStatus == ServiceModel.Status.InstallFailed || m.CurrentStatus == ServiceModel.Status.NeedReboot);
            if (model == null)
            {
                // With no such service the notification is left as it was, so a shown one stays
                // until OnCloseNotificationArea hides it.
                return;
            }

            this.Notification.ServiceModel = model;
            this.Notification.Status = "ShowNotification";
            // Raised on every update while a matching service exists, even when it is the same
            // service as before.
            this.ServiceStatusChangedExtended.SafeInvoke(
                this,
                new ServiceStatusChangedExtendedEventArgs { ServiceIdentifier = model.ServiceIdentifier, ServiceName = model.ServiceName, InstallChecks = model.InstallChecks, ServiceStatus = model.CurrentStatus });
        }
    }

    public class ProfileViewModel
    {
        public ProfileViewModel(ServicesStatus servicesStatus)
        {
            this.ServicesStatus = servicesStatus;
        }

        public ServicesStatus ServicesStatus { get; }

        public void OnCloseNotificationArea()
        {
            // Only the status string changes; the ServiceModel stays, and the next update with a
            // matching service shows the area again.
            this.ServicesStatus.Notification.Status = "HideNotification";
        }
    }

    public class ActiveServicesViewModel
    {
        private readonly IServiceModelList serviceModelList;
        private ICollectionView activeServicesView;

        public ActiveServicesViewModel(IServiceModelList serviceModelList)
        {
            this.serviceModelList = serviceModelList;
        }

        /// <summary>The tiles of the services that are in use, made when the window first asks for it.</summary>
        public ICollectionView ActiveServicesView => this.activeServicesView ?? (this.activeServicesView = this.CreateView());

        private ICollectionView CreateView()
        {
            // The view wraps the list's own ObservableCollection, so adds and removes there show
            // up in it.
            var view = new CollectionViewSource { Source = this.serviceModelList.ServiceViewModels }.View;
            view.Filter = tile => ((ServiceViewModel)tile).Enabled;
            return view;
        }
    }

    public class InactiveServicesViewModel
    {
        public ICommand SlideOutCommand { get; set; }
    }

    /// <summary>
    /// Holds the MiniGui window's view models and feeds them the service list from the service host
    /// (SVC.GET_SERVICEMODEL_LIST, answered with the service models).
    /// </summary>
    public class ViewModelHost : WinCore.Interface.IMessageHandler, IDisposable
    {
        private readonly IMessageBroker messageBroker;
        private readonly IServiceStatusMonitor serviceStatusMonitor;

        public ViewModelHost(IMessageBroker messageBroker, IServiceStatusMonitor serviceStatusMonitor, IUriHandler uriHandler, IBackendConnectionStateProvider backendConnectionStateProvider)
        {
            this.messageBroker = messageBroker;
            this.serviceStatusMonitor = serviceStatusMonitor;
            // Every view model built here shares this one ServiceViewModelList, so list updates
            // reach the status, profile and active-services models together.
            this.ServiceList = new ServiceViewModelList();
            this.ServicesStatus = new ServicesStatus(this.ServiceList);
            this.ProfileViewModel = new ProfileViewModel(this.ServicesStatus);
            this.ActiveServicesViewModel = new ActiveServicesViewModel(this.ServiceList);
            this.HeaderViewModel = new HeaderViewModel(new InactiveServicesViewModel());
            // The descriptors tell MessageSerializer which parameter type each command carries;
            // they are registered before subscribing so HandleMessage can deserialize the first
            // message.
            MessageSerializer.RegisterMessage(new MessageDescriptor("SVC.GET_SERVICEMODEL_LIST.SUCCESS", typeof(Message<ServiceModelDictionary>)));
            MessageSerializer.RegisterMessage(new MessageDescriptor("SVC.MODEL_CHANGED", typeof(Message<List<ServiceModel>>)));
            // Only MODEL_CHANGED is subscribed; the SUCCESS reply reaches HandleMessage because
            // RequestServiceList passes this as the request's handler.
            this.messageBroker.RegisterMessageHandler(this, "SVC.MODEL_CHANGED");
            // Instance points at the most recently constructed host.
            Instance = this;
        }

        public static ViewModelHost Instance { get; private set; }

        /// <summary>The communicator connection, when the window's broker is one.</summary>
        public ICommunicatorClientProxy CommunicatorProxy => this.messageBroker as ICommunicatorClientProxy;

        public ServiceViewModelList ServiceList { get; }

        public ServicesStatus ServicesStatus { get; }

        public ProfileViewModel ProfileViewModel { get; }

        public ActiveServicesViewModel ActiveServicesViewModel { get; }

        public HeaderViewModel HeaderViewModel { get; }

        public void RequestServiceList()
        {
            this.messageBroker.DispatchRequestAsync(Message.CreateRequest("SVC.GET_SERVICEMODEL_LIST"), null, this);
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (command == "SVC.GET_SERVICEMODEL_LIST.SUCCESS")
            {
                // A message without a usable parameter is ignored, leaving the list as it was.
                var serviceModels = Message<ServiceModelDictionary>.GetParameter(MessageSerializer.DeSerializeMessage(message));
                if (serviceModels != null)
                {
                    this.ServiceList.UpdateServiceList(serviceModels);
                }
            }
            else if (command == "SVC.MODEL_CHANGED")
            {
                var serviceModels = Message<List<ServiceModel>>.GetParameter(MessageSerializer.DeSerializeMessage(message));
                if (serviceModels != null)
                {
                    // MODEL_CHANGED only refreshes services already listed; new services arrive
                    // only through a full list reply.
                    this.ServiceList.UpdateServiceModelList(serviceModels);
                }
            }
        }

        public void Dispose()
        {
            this.messageBroker.UnregisterMessageHandler(this, "SVC.MODEL_CHANGED");
            (this.serviceStatusMonitor as IDisposable)?.Dispose();
            // Instance is cleared only if it still points to this host, so disposing an older host
            // does not clear a newer one.
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
