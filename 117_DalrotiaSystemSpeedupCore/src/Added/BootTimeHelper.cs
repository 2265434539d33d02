// Added: the boot-time helper the service (076) and the host's boot optimizer (095) call, declared nowhere; only the
// called member that can be built is written. The test shortcuts are the startup-folder entries that measure the boot
// (their creator, BootOptimizerService, is left out of the build); no first-commit file names them, so the name is set here.
using System;
using System.IO;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public static class BootTimeHelper
    {
        public const string TestShortcutName = GlobalDefinitions.ProductName + "BootTime.lnk";

        /// <summary>Removes the boot-time test shortcuts from the common and the user startup folders; a missing one is skipped.</summary>
        public static void DeleteTestShortcuts()
        {
            foreach (var folder in new[] { Environment.SpecialFolder.CommonStartup, Environment.SpecialFolder.Startup })
            {
                try
                {
                    var dir = Environment.GetFolderPath(folder);
                    if (!string.IsNullOrEmpty(dir))
                        File.Delete(Path.Combine(dir, TestShortcutName));
                }
                catch (Exception ex)
                {
                    Log.Warning(LogModule.BootOptimizer, "Cannot delete test shortcut: " + ex.Message);
                }
            }
        }
    }
}
