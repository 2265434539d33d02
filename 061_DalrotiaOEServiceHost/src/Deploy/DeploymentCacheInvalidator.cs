/*
 * Once a day, marks the "deployment" entries in the product's temp directory as invalid in the
 * download cache. The run is skipped while the install proxy is busy.
 */
namespace Dalrotia.OE.ServiceHost.Deploy
{
    using System.ComponentModel.Composition;

    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    /// <summary>
    /// Cache clean-up based on scheduled actions. Clean-up will run once per 24 hours effectively.
    /// </summary>
    public class DeploymentCacheInvalidator : IDeploymentCacheInvalidator
    {
        private readonly IOeProductInfo oeProductInfo;
        private readonly IServiceInstallProxy serviceInstallProxy;

        [ImportingConstructor]
        public DeploymentCacheInvalidator(IOeProductInfo oeProductInfo, IServiceInstallProxy serviceInstallProxy)
        {
            this.oeProductInfo = oeProductInfo;
            this.serviceInstallProxy = serviceInstallProxy;
        }

        /// <summary>
        /// Marked with ScheduledDailyAction, which schedules this method to run daily.
        /// </summary>
        [ScheduledDailyAction]
        public void CleanupDeployments()
        {
            // Skipping while busy leaves files in place that a running deployment may still use. A
            // skipped run just waits for the next daily call.
            if (this.serviceInstallProxy.IsBusy)
            {
                return;
            }

            DownloadCache.Instance.Invalidate(this.oeProductInfo.TempDirectory, "deployment");
        }
    }
}
