namespace Dalrotia.Optimizer.Core.DeviceOptimization
{
    using System;
    using System.IO;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Optimizer.Common.Native;

    /// <summary>
    /// Class that helps to track freed space on disk
    /// </summary>
    public class DiskSpaceHelper
    {
        /// <summary>
        /// Inidicates if DiskSpaceHelper has been initialized
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Disk to track
        /// </summary>
        private DriveInfo _diskInfo;

        /// <summary>
        /// Last known free space, in bytes.
        /// </summary>
        private long _lastFreeSpace;

        /// <summary>
        /// Total freed space since object creation/init, in bytes
        /// </summary>
        public long TotalSpaceFreed;

        /// <summary>
        /// Delegate for "space freed" notification.
        /// </summary>
        public Action<long> OnSpaceFreed;

        /// <summary>
        /// The drive letter compared against on initialization.
        /// </summary>
        private char _currentDriveLetter = '-';

        /// <summary>
        /// Initializes the specified drive letter.
        /// </summary>
        /// <param name="driveLetter">The drive letter.</param>
        public void Init(char driveLetter)
        {
            // Init first clears the state, so a failed Init leaves the helper inactive and Update
            // does nothing.
            _initialized = false;
            TotalSpaceFreed = 0;

            try
            {
                // A new DriveInfo is created only when the letter differs from
                // _currentDriveLetter. That field is never assigned in this class, so it stays '-'
                // and every letter other than '-' creates a new DriveInfo.
                if (driveLetter != _currentDriveLetter)
                {
                    _diskInfo = new DriveInfo(driveLetter.ToString());
                }

                // This is the baseline free space. Only increases above it are counted as freed
                // space.
                _lastFreeSpace = _diskInfo.AvailableFreeSpace;

                _initialized = true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Cleaner, "Can't initialize DiskSpaceHelper, error: " + e.Message);
                return;
            }
        }

        /// <summary>
        /// Updates the space freed.
        /// </summary>
        public void Update()
        {
            if (!_initialized)
            {
                return;
            }

            var currentFreeSpace = _diskInfo.AvailableFreeSpace;
            var freedSpace = currentFreeSpace - _lastFreeSpace;

            // A drop or no change in free space is ignored and the baseline stays the same. For
            // example, with a baseline of 100, a reading of 90 is ignored, and a later reading of
            // 130 counts 30, not 40.
            if (freedSpace <= 0)
            {
                return;
            }

            TotalSpaceFreed += freedSpace;
            _lastFreeSpace = currentFreeSpace;

            if (OnSpaceFreed != null)
            {
                // The callback receives only the change since the last counted reading, not the
                // running total.
                OnSpaceFreed(freedSpace);
            }
        }
    }
}
