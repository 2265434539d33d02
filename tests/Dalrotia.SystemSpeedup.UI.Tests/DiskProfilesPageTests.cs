/*
 * Runs the disk-profiles view model against FakeDiskOptimizer, whose profile apply always fails.
 * The page loads its profiles when shown. The test waits for loading to end with a profile
 * selected, runs Apply, and then polls the page state, since that state changes after the commands
 * return.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.UI.Tests
{
    // Disk profiles page (140), driven as its view drives it.
    public class DiskProfilesPageTests
    {
        // Disk profiles: a profile the service fails to apply is not reported as applied, and the loading overlay goes.
        [Fact]
        public void FailedProfileApplyIsNotReportedApplied()
        {
            var c = new UnityContainer();
            var service = new FakeDiskOptimizer();
            c.RegisterInstance<IDiskOptimizerServiceClient>(service);
            // Unity builds the view model and gives it FakeDiskOptimizer through the
            // IDiskOptimizerServiceClient registration.
            var page = c.Resolve<DiskToolsBoardDiskOptimizerViewModel>();
            page.OnShowView();
            // The single Capacity profile is also the active one, so it is expected to be selected
            // once loading ends.
            Assert.True(SpinWait.SpinUntil(() => !page.IsBusy && page.ProfileItems.Any(i => i.IsSelected), 10000));

            page.ApplyCommand.Execute(null);

            // SetActiveProfile must be called exactly once, with the busy and loading flags
            // cleared afterwards.
            Assert.True(SpinWait.SpinUntil(() => service.Applied == 1 && !page.IsBusy && !page.LoadingAnimation, 10000));
            // ProfileApplied must stay false for the 500 ms after the failed apply.
            Assert.False(SpinWait.SpinUntil(() => page.ProfileApplied, 500));
        }

        private class FakeDiskOptimizer : IDiskOptimizerServiceClient
        {
            /// <summary>
            /// Incremented by the model's call and read by the test's polling, hence volatile.
            /// </summary>
            public volatile int Applied;
            public DiskOptimizerGetProfilesResponse GetProfiles() => new DiskOptimizerGetProfilesResponse
            {
                Response = EResponse.Success,
                Profiles = new List<DiskOptimizerProfile> { new DiskOptimizerProfile { Type = DiskOptimizerProfileType.Capacity } }
            };
            public DiskOptimizerGetActiveProfileResponse GetActiveProfile() =>
                new DiskOptimizerGetActiveProfileResponse { Response = EResponse.Success, ProfileType = DiskOptimizerProfileType.Capacity };
            /// <summary>
            /// Counts the call and answers Failed.
            /// </summary>
            public DefaultResponse SetActiveProfile(DiskOptimizerSetProfileArgs args) { Applied++; return new DefaultResponse { Response = EResponse.Failed }; }
            public DefaultResponse GetActivationStatus() => new DefaultResponse { Response = EResponse.Success };
            public DiskOptimizerGetProfileStateResponse GetSystemState() => new DiskOptimizerGetProfileStateResponse { Response = EResponse.Failed };
            public DefaultResponse OpenShortcut(DiskOptimizerOpenShortcutArgs args) => null;
        }
    }
}
