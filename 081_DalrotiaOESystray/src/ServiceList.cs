/*
 * Keeps a list of service models in step with incoming snapshots. A full dictionary update adds
 * unseen identifiers, drops identifiers missing from the dictionary, and copies status into the
 * remaining entries. A plain list update only refreshes entries that are already present. Each
 * path raises Updated at most once, and only when some step reports a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Systray {
    public class ServiceList : IServiceModelList {
        public ServiceList() {
            ServiceModels = new List<ServiceModel>();
        }

        public event EventHandler<EventArgs> Updated;

        public List<ServiceModel> ServiceModels {
            get;
            private set;
        }

        public void UpdateServiceList(ServiceModelDictionary serviceModelDictionary) {
            // The non-short-circuit | makes all three steps run even after an earlier one returns
            // true. With || a call that added a service would skip both the removal and the status
            // refresh.
            if ( AddServices(serviceModelDictionary) | RemoveNotExistingServices(serviceModelDictionary) | UpdateServiceModelListInternal(serviceModelDictionary.Values.ToList())) {
                FireUpdated();
            }
        }

        public void UpdateServiceModelList(List<ServiceModel> serviceModels) {
            if ( UpdateServiceModelListInternal(serviceModels)) {
                FireUpdated();
            }
        }

        protected bool AddServiceIfNotExist(ServiceModel serviceModel, ServiceModel.Status status) {
            // Matching is by ServiceIdentifier alone, so a second model with the same identifier
            // is ignored and the entry already in the list is kept.
            var item = GetService(serviceModel.ServiceIdentifier);
            if (item == null) {
                // The dictionary's own instance goes into the list, so a later status update in
                // this same call compares that entry with itself.
                ServiceModels.Add(serviceModel);
                return true;
            }
            return false;
        }

        protected ServiceModel GetService(string serviceIdentifier) {
            return ServiceModels.FirstOrDefault(s => s.ServiceIdentifier == serviceIdentifier);
        }

        protected bool AddServices(ServiceModelDictionary serviceModelDictionary) {
            var somethingChanged = false;
            foreach (var serviceItemKey in serviceModelDictionary.Keys) {
                var viewModel = serviceModelDictionary[serviceItemKey];
                if (AddServiceIfNotExist(viewModel, viewModel.CurrentStatus)) {
                    somethingChanged = true;
                }
            }

            return somethingChanged;
        }

        protected bool RemoveNotExistingServices(ServiceModelDictionary serviceModelDictionary ) {
            var serviceIDs = serviceModelDictionary.Keys;
            var viewModelsToRemoveList = new List<ServiceModel>();

            foreach (var activeService in ServiceModels) {
                // A list entry is kept only when some key equals its identifier. If the match is
                // null or empty it is treated as missing, so a service whose identifier is the
                // empty string is removed.
                var activeServiceKey = (from s in serviceIDs where s == activeService.ServiceIdentifier select s).FirstOrDefault();

                if (string.IsNullOrEmpty(activeServiceKey)) {
                    viewModelsToRemoveList.Add(activeService);
                }
            }

            // Removal happens in a second loop because changing ServiceModels while the first
            // foreach runs over it would throw.
            foreach (var svmToRemove in viewModelsToRemoveList) {
                ServiceModels.Remove(svmToRemove);
            }

            return viewModelsToRemoveList.Count > 0;
        }

        protected bool UpdateServiceModelListInternal(List<ServiceModel> serviceModels) {
            var somethingChanged = false;
            foreach (var serviceModel in serviceModels) {
                if (UpdateServiceModelInternal(serviceModel)) {
                    somethingChanged = true;
                }
            }
            return somethingChanged;
        }

        protected bool UpdateServiceModelInternal(ServiceModel serviceModel) {
            var vm = FindServiceViewModel(serviceModel.ServiceIdentifier);
  
            // Models whose identifier is not in the list are ignored here; adding new ones is left
            // to AddServices.
            if( null == vm ) {
               return false; 
            }
   
            var somethingChanged = vm.CurrentStatus != serviceModel.CurrentStatus || vm.ShowNotification != serviceModel.ShowNotification || vm.Notification != serviceModel.Notification || vm.Visible != serviceModel.Visible || vm.Order != serviceModel.Order;
            // Icons count as changed when both exist and their names differ, or when exactly one
            // of them is null. Two null icons count as unchanged.
            if (null != serviceModel.Icon && null != vm.Icon) {
                somethingChanged = somethingChanged || vm.Icon.Name != serviceModel.Icon.Name;
            }
            else if(serviceModel.Icon != vm.Icon) {
                somethingChanged = true;
            }
            // The status is copied even when nothing differs, so the result only decides whether
            // Updated fires.
            vm.UpdateStatus( serviceModel );

            return somethingChanged;
        }

        protected ServiceModel FindServiceViewModel(string serviceIdentifier) {
            foreach (var serviceViewModel in ServiceModels) {
                if (serviceViewModel.ServiceIdentifier.Equals(serviceIdentifier)) {
                    return serviceViewModel;
                }
            }
            return null;
        }

        void FireUpdated() {
            Updated.SafeInvoke(this, EventArgs.Empty);
        }
    }
}
