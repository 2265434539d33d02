/*
 * Tracks a package download as a progress task measured in bytes. It starts from the estimated
 * size, takes the reported total on each update, advances only from reported byte counts and
 * counts as stuck after one minute without an update.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring
{
    using System;
    using Configuration;
    using Helper;

    public class DownloadTask : TaskBase
    {
        private DateTime _lastUpdateTime;

        public DownloadTask(IClock clock, ApplicationPackageInfo package) 
            : base(clock, package.PackageId, package.DownloadInfo.EstimatedSizeInBytes, TimeSpan.FromMinutes(1))
        {
        }

        public override bool IsStuck => IsRunning && Clock.UtcNow - LastUpdateTime >= Timeout;

        /// <summary>
        /// Falls back to the start time until the first update after starting arrives, so a fresh
        /// download gets the full minute before being judged stuck.
        /// </summary>
        private DateTime LastUpdateTime => StartTime > _lastUpdateTime ? StartTime.Value : _lastUpdateTime;

        public void UpdateProgress(long receivedBytes, long totalBytes)
        {
            if (!IsRunning)
            {
                return;
            }

            _lastUpdateTime = Clock.UtcNow;

            MaxProgress = totalBytes;
            UpdateProgress(receivedBytes);
        }

        public override bool IsAutoProgress => false;
    }
}
