using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.UI.ViewModels;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.Optimizer.UI.Tests
{
    // Disk profiles page (044), driven as its view drives it.
    public class DiskToolsBoardDiskOptimizerViewModelTests
    {
        // Disk profiles: when the service call throws during an apply, the page is freed and the loading overlay goes.
        [Fact]
        public void ThrowingProfileApplyClearsTheLoadingOverlay()
        {
            var c = new UnityContainer();
            var service = new ThrowingDiskOptimizer();
            c.RegisterInstance<IDiskOptimizerServiceClient>(service);
            c.RegisterInstance<ILicenseServiceClient>(new PaidLicence());
            var page = c.Resolve<DiskToolsBoardDiskOptimizerViewModel>();
            page.OnShowView();
            Assert.True(SpinWait.SpinUntil(() => !page.IsBusy && page.ProfileItems.Any(i => i.IsSelected), 10000));

            page.ApplyCommand.Execute(null);

            Assert.True(SpinWait.SpinUntil(() => service.Applied == 1 && !page.IsBusy && !page.LoadingAnimation, 10000));
        }

        /// <summary>The licence check stays: the test begins behind it with its own answer (the feature is there).</summary>
        private class PaidLicence : ILicenseServiceClient
        {
            public event LicenseValidatedEventHandler LicenseValidated { add { } remove { } }
            public LicenseResponse GetLicense() => new LicenseResponse { Response = EResponse.Success };
            public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args) =>
                new LicenseFeatureResponse { Response = EResponse.Success, Available = LicenseFeatureAvailable.Unrestricted };
            public DefaultResponse OpenConnect(ConnectSectionArgs args) => null;
            public DefaultResponse ActivateLicense(LicenseActivateArgs args) => null;
        }

        private class ThrowingDiskOptimizer : IDiskOptimizerServiceClient
        {
            public volatile int Applied;
            public DiskOptimizerGetProfilesResponse GetProfiles() => new DiskOptimizerGetProfilesResponse
            {
                Response = EResponse.Success,
                Profiles = new List<DiskOptimizerProfile> { new DiskOptimizerProfile { Type = DiskOptimizerProfileType.Capacity } }
            };
            public DiskOptimizerGetActiveProfileResponse GetActiveProfile() =>
                new DiskOptimizerGetActiveProfileResponse { Response = EResponse.Success, ProfileType = DiskOptimizerProfileType.Capacity };
            public DefaultResponse SetActiveProfile(DiskOptimizerSetProfileArgs args) { Applied++; throw new InvalidOperationException("host gone"); }
            public DefaultResponse GetActivationStatus() => new DefaultResponse { Response = EResponse.Success };
            public DiskOptimizerGetProfileStateResponse GetSystemState() => new DiskOptimizerGetProfileStateResponse { Response = EResponse.Failed };
            public DefaultResponse OpenShortcut(DiskOptimizerOpenShortcutArgs args) => null;
        }
    }
}
