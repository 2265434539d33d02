/*
 * Finds the drive holding the Program Files folder and reports the free bytes available on it,
 * logging and returning false when no drive root is found or the drive query throws.
 */
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using System;
using System.IO;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    [ExportEx(typeof(ISystemDiskHelper))]
    public class SystemDiskHelper : ISystemDiskHelper
    {
        private readonly IEnvironment _environment;
        private readonly ILogger<SystemDiskHelper> _logger;

        public SystemDiskHelper(IEnvironment environment, ILogger<SystemDiskHelper> logger)
        {
            _environment = environment;
            _logger = logger;
        }

        public bool TryGetFreeSpace(out long freeSpace)
        {
            // -1 marks "no value", so callers see it on both failure returns.
            freeSpace = -1;

            // GetPathRoot turns a folder such as C:\Program Files into C:\, and yields empty or
            // null for an empty or relative path.
            var driveRootPath = Path.GetPathRoot(_environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            if (string.IsNullOrEmpty(driveRootPath))
            {
                _logger.Warn("Could not get system drive path");
                return false;
            }
            try
            {                
                // AvailableFreeSpace honours per-user disk quotas, unlike TotalFreeSpace.
                freeSpace = new DriveInfo(driveRootPath).AvailableFreeSpace;
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Could not get free space for drive " + driveRootPath);
                return false;
            }
        }
    }
}
