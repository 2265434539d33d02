/*
 * Uses a marker file in the session directory to detect whether a scheduled run of the starter
 * took place. MarkSchedulerWorks writes the file (Program calls it for -umh with -stest), and
 * CheckIfSchedulerWorks polls for it and deletes it once found. Both refuse to touch the file when
 * the directory or the file exists but FileSystemSecurityHelper does not accept it as an actual
 * path.
 */
using System;
using System.IO;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.Core.Common.Starter
{
    public static class Scheduler
    {
        public static void MarkSchedulerWorks()
        {
            var schedulerTestFile = Path.Combine(UserModeHelper.FullSessionDir, "scheduler.test");
            // An existing directory or file that is rejected blocks the write; a missing one is
            // let through.
            if ((Directory.Exists(UserModeHelper.FullSessionDir) && !FileSystemSecurityHelper.IsActualPath(UserModeHelper.FullSessionDir)) ||
                (File.Exists(schedulerTestFile) && !FileSystemSecurityHelper.IsActualFileName(schedulerTestFile)))
            {
                Log.Error(LogModule.COMMON_STARTER, "Invalid scheduler file");
            }
            else
            {
                // Up to five write attempts with a 250 ms sleep after each failure, so at most
                // 1.25 s of sleeping; after the fifth failure it gives up without logging.
                var retryCount = 0;
                while (retryCount < 5)
                {
                    if (FileUtils.WriteAllTextToFile(schedulerTestFile, "1"))
                    {
                        break;
                    }
                    Thread.Sleep(250);
                    retryCount++;
                }
            }
        }

        public static bool CheckIfSchedulerWorks()
        {
            Log.Info(LogModule.COMMON_STARTER, "Check if scheduler works");

            var schedulerTestFile = Path.Combine(UserModeHelper.FullSessionDir, "scheduler.test");
            if ((Directory.Exists(UserModeHelper.FullSessionDir) && !FileSystemSecurityHelper.IsActualPath(UserModeHelper.FullSessionDir)) ||
                (File.Exists(schedulerTestFile) && !FileSystemSecurityHelper.IsActualFileName(schedulerTestFile)))
            {
                Log.Error(LogModule.COMMON_STARTER, "Invalid scheduler file");
            }
            else
            {
                // Polls 61 times, i from 0 to 60, sleeping one second after each miss, so a
                // missing marker costs about 61 seconds; the logged i is roughly the seconds
                // waited.
                for (var i = 0; i <= 60; ++i)
                {
                    if (File.Exists(schedulerTestFile))
                    {
                        Log.Info(LogModule.COMMON_STARTER,
                            $"Scheduler check took {i} sec.");
                        try
                        {
                            // A failed delete is only logged; the check still returns true.
                            File.Delete(schedulerTestFile);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(LogModule.COMMON_STARTER, "Can't delete check scheduler file, error: " + ex.Message);
                        }
                        return true;
                    }
                    Thread.Sleep(1000);
                }
                Log.Error(LogModule.COMMON_STARTER, "Scheduler check failed!");
            }

            return false;
        }
    }
}
