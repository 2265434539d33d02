/*
 * Sends the stored bundle id as a deploy request on a timer until it has been delivered once. Each
 * tick reads the id from shared settings and compares it with the id recorded as already sent; an
 * empty or already sent id stops the timer. A success reply, or any error other than a general
 * error, records the current id as sent and stops the timer. So only general errors lead to
 * another attempt on a later tick, until the timer's timeout ends the attempts.
 */
using ITimeoutTimer = Dalrotia.OE.WinCore.Interface.ITimeoutTimer;
using System;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class BundleIdReporter : IDisposable
    {
        private readonly IDeployRequestSender deployRequestSender;
        private ITimeoutTimer timeoutTimer;
        private bool disposed;

        public BundleIdReporter(ITimeoutTimer timeoutTimer, IDeployRequestSender deployRequestSender)
        {
            this.timeoutTimer = timeoutTimer;
            this.deployRequestSender = deployRequestSender;
            deployRequestSender.OnDeployError += (sender, args) =>
            {
                // General errors leave the timer running so the request is retried; every other
                // error is treated as final and the id is marked as sent.
                if (args.DeployErrorResult != DeployErrorResult.GeneralError) SaveAndStopSendingBundleId();
            };
            deployRequestSender.OnDeploySuccess += (sender, args) => SaveAndStopSendingBundleId();
        }

        private static string GetSentBundleId()
        {
            return OeSharedSettingsAccessor.Instance.Get("BundleIdSent");
        }

        private void SaveAndStopSendingBundleId()
        {
            SaveSentBundleId();
            StopSendingBundleId();
        }

        private void StopSendingBundleId()
        {
            timeoutTimer.Stop();
        }

        private void SaveSentBundleId()
        {
            // Stores the id read at the time of the reply, which is the current setting value, not
            // necessarily the one that was sent.
            OeSharedSettingsAccessor.Instance.Set("BundleIdSent", GetBundleId());
        }

        public void StartSendingBundleId(TimeSpan interval, TimeSpan timeOut)
        {
            // Ticks send nothing until this method has attached the Elapsed handler.
            timeoutTimer.Elapsed += (sender, args) => SendBundleId();
            timeoutTimer.Start(interval, timeOut);
        }

        public void SendBundleId()
        {
            var bundleId = GetBundleId();
            if (!ShouldSendBundleId(bundleId))
            {
                StopSendingBundleId();
                return;
            }
            deployRequestSender.SendDeployRequest(bundleId, "bundle");
        }

        private bool ShouldSendBundleId(string bundleId)
        {
            var bundleIdIsNotEmpty = !string.IsNullOrEmpty(bundleId);
            var sentBundleId = GetSentBundleId();
            // Example: BundleId "x" with BundleIdSent "x" returns false; once BundleId changes it
            // returns true until the new value is saved.
            return bundleIdIsNotEmpty && sentBundleId != bundleId;
        }

        private string GetBundleId()
        {
            return OeSharedSettingsAccessor.Instance.Get("BundleId") ?? string.Empty;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing && timeoutTimer != null)
            {
                timeoutTimer.Dispose();
                timeoutTimer = null;
            }

            disposed = true;
        }
    }
}
