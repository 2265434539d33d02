/*
 * Turns list updates from an IServiceModelList into a single ServiceStatusChangedExtended event
 * that describes the service most worth reporting. A model in InstallFailed or NeedReboot status
 * wins and is remembered. Next comes any model in a download-failed, install-failed or restarting
 * state. With neither, the remembered model is reported again.
 */
using System.Linq;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Systray {
    public class ServicesStatus : PropertyChangedNotifier, IServicesStatus {
        public ServicesStatus(IServiceModelList serviceModelList) {
            this.serviceModelList = serviceModelList;
            // This subscription is the only trigger, so events appear only after the list raises
            // Updated.
            this.serviceModelList.Updated += OnServiceModelListUpdated;
        }

        public event System.EventHandler<ServiceStatusChangedExtendedEventArgs> ServiceStatusChangedExtended;

        readonly IServiceModelList serviceModelList;
        /// <summary>
        /// Set only by the first tier, and null until a model first reaches InstallFailed or
        /// NeedReboot.
        /// </summary>
        ServiceModel lastServiceViewModelChanged = null;

        void OnServiceModelListUpdated(object sender, System.EventArgs eventArgs) {
            UpdateNotificationMessage();
        }

        void UpdateNotificationMessage() {
            var installFailedOrNeedReboot = serviceModelList.ServiceModels.Where(svm => svm.CurrentStatus == ServiceModel.Status.InstallFailed || svm.CurrentStatus == ServiceModel.Status.NeedReboot).ToList();

            if (installFailedOrNeedReboot.Any()) {
                // Only this tier is remembered, so a later update with no failing model repeats
                // this service's details.
                lastServiceViewModelChanged = installFailedOrNeedReboot.First();
                FireServiceStatusChangedExtended(installFailedOrNeedReboot.First());
                return;
            }

            var downloadFailedOrInstalledOrRestarting = serviceModelList.ServiceModels.Where(svm => svm.IsInDownloadFailedState || svm.IsInInstallFailedState || svm.IsInRestartingState).ToList();

            if (downloadFailedOrInstalledOrRestarting.Any()) {
                FireServiceStatusChangedExtended(downloadFailedOrInstalledOrRestarting.First());
                return;
            }

            // The remembered model is the same object as before, so it carries whatever status it
            // holds now. While it is still null, nothing is raised.
            FireServiceStatusChangedExtended(lastServiceViewModelChanged);
        }

        void FireServiceStatusChangedExtended(ServiceModel serviceViewModel) {
            if ( null == serviceViewModel ) {
                return;
            }
            var eventArgs = new ServiceStatusChangedExtendedEventArgs {ServiceIdentifier = serviceViewModel.ServiceIdentifier, ServiceName = serviceViewModel.ServiceName, InstallChecks = serviceViewModel.InstallChecks, ServiceStatus = serviceViewModel.CurrentStatus};
            ServiceStatusChangedExtended.SafeInvoke(this, eventArgs);
        }
    }
}
