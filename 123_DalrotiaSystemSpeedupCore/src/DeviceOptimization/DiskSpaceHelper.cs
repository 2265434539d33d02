/*
 * Measures space freed on one drive by sampling its available free space. Init records a baseline,
 * and Update adds any rise to TotalSpaceFreed and reports it through OnSpaceFreed.
 */
using System;
using System.IO;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization
{
    public class DiskSpaceHelper
    {
        bool _initialized;
        DriveInfo _diskInfo;
        char _currentDriveLetter = '-';
        long _lastFreeSpace;

        public long TotalSpaceFreed;
        public Action<long> OnSpaceFreed;

        public void Init(char driveLetter)
        {
            // These are reset first, so a failed Init leaves Update inert and the total at zero.
            _initialized = false;
            TotalSpaceFreed = 0;
            try
            {
                if (driveLetter != _currentDriveLetter)
                {
                    _diskInfo = new DriveInfo(driveLetter.ToString());
                }

                _lastFreeSpace = _diskInfo.AvailableFreeSpace;

                _initialized = true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Repairer, "Can't initialize DiskSpaceHelper, error: " + ex.Message);
            }
        }

        public void Update()
        {
            if (!_initialized)
            {
                return;
            }

            long currentFreeSpace = _diskInfo.AvailableFreeSpace;
            long freed = currentFreeSpace - _lastFreeSpace;
            // A drop in free space is ignored and keeps the old baseline. For example, baseline 10
            // GB, then a sample of 9 GB, then 12 GB reports only 2 GB freed.
            if (freed <= 0)
            {
                return;
            }

            TotalSpaceFreed += freed;
            _lastFreeSpace = currentFreeSpace;

            if (OnSpaceFreed != null)
            {
                OnSpaceFreed(freed);
            }
        }
    }
}
