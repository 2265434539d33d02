/*
 * Host utilities for drives, power, processes, file icons and the host version. The constructor
 * starts a background enumeration of ready drives into a list and signals an event when it
 * finishes. GetLocalDrives waits on that event for up to five seconds and hands out a copy of the
 * list. Shutdown and restart report Error only when PowerApi throws. Process closing runs on a
 * background task and returns before it finishes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class UtilsService : HostBaseService, IUtilsServiceHost
    {
        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        /// <summary>
        /// Filled once by the background loader. Readers receive a copy only after
        /// _localDrivesListLoaded is signaled.
        /// </summary>
        private readonly List<UtilsGetDrivesResponseItem> _localDrivesList = new List<UtilsGetDrivesResponseItem>();
        /// <summary>
        /// Signaled when loading ends, whether or not enumeration succeeded, so waiters are not
        /// held for the full timeout after a failure.
        /// </summary>
        private readonly System.Threading.ManualResetEvent _localDrivesListLoaded = new System.Threading.ManualResetEvent(false);

        public UtilsService()
        {
            // The drive list loads off the constructing thread, so GetLocalDrives can be called
            // before loading has finished.
            Core.Common.Library.TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, LoadLocalDrivesList);
        }

        private void LoadLocalDrivesList()
        {
            _localDrivesList.Clear();

            try
            {
                foreach (var driveInfo in DriveInfo.GetDrives())
                {
                    if (!driveInfo.IsReady)
                    {
                        continue;
                    }

                    // Only fixed drives are checked for SSD, using the first character of the root
                    // name: "C:\" is checked as 'C'.
                    var isSsd = driveInfo.DriveType == DriveType.Fixed && string.IsNullOrWhiteSpace(driveInfo.Name) == false && DiskInfo.IsSSD(driveInfo.Name[0]);

                    _localDrivesList.Add(new UtilsGetDrivesResponseItem
                    {
                        Type = (UtilsGetDrivesType)driveInfo.DriveType, // same members and values as DriveType
                        Name = driveInfo.Name,
                        Label = driveInfo.VolumeLabel,
                        Flags = isSsd ? UtilsGetDrivesFlags.Ssd : UtilsGetDrivesFlags.None
                    });
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Host, "Unable to get local drives list: " + e.Message);
            }

            // Signaling happens outside the enumeration try, so a failure partway through still
            // releases waiters, which then receive the drives added before the failure.
            try
            {
                _localDrivesListLoaded.Set();
            }
            catch (Exception)
            {
            }
        }

        public DefaultResponse CloseWindows()
        {
            DefaultResponse result;

            try
            {
                PowerApi.Shutdown();

                result = new DefaultResponse
                {
                    Response = EResponse.Success
                };
            }
            catch (Exception)
            {
                result = new DefaultResponse
                {
                    Response = EResponse.Error
                };
            }

            return result;
        }

        public UtilsVersionResponse GetOptimizerHostVersion()
        {
            // Returns "---" when the Version value cannot be read from the OptimizerHost registry
            // key.
            var result = (string)RegistryBackend.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\OptimizerHost", "Version", "---", false);

            return new UtilsVersionResponse
            {
                Response = EResponse.Success,
                Version = result
            };
        }

        public UtilsGetDrivesResponse GetLocalDrives()
        {
            // Returns ServiceBusy with an empty list if loading has not finished within 5000 ms.
            // The result is a copy, so callers cannot change the shared list.
            if (_localDrivesListLoaded.WaitOne(5000))
            {
                return new UtilsGetDrivesResponse
                {
                    Drives = new List<UtilsGetDrivesResponseItem>(_localDrivesList),
                    Response = EResponse.Success
                };
            }

            return new UtilsGetDrivesResponse
            {
                Drives = new List<UtilsGetDrivesResponseItem>(),
                Response = EResponse.ServiceBusy,
            };
        }

        public UtilsGetSystemDriveTypeResponse GetSystemDriveType()
        {
            return new UtilsGetSystemDriveTypeResponse
            {
                Response = EResponse.Success,
                Type = DiskInfo.IsSSD(GlobalFunctions.GetSystemDrive()) ? UtilsDriveType.SSD : UtilsDriveType.HDD
            };
        }

        public DefaultResponse RestartWindows()
        {
            DefaultResponse result;

            try
            {
                PowerApi.Reboot();

                result = new DefaultResponse
                {
                    Response = EResponse.Success
                };
            }
            catch (Exception)
            {
                result = new DefaultResponse
                {
                    Response = EResponse.Error
                };
            }

            return result;
        }

        public UtilsResultBoolResponse GetProcessRunning(UtilsGetProcessRunningArgs args)
        {
            var result = new UtilsResultBoolResponse
            {
                Response = EResponse.Success,
                Value = false
            };

            // Matches by name without extension, so "app.exe" looks for processes named "app".
            var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(args.Name));

            foreach (var process in processes)
            {
                try
                {
                    // A process whose first thread is waiting with reason Suspended is treated as
                    // not running.
                    var suspended = process.Threads[0].ThreadState == ThreadState.Wait && process.Threads[0].WaitReason == ThreadWaitReason.Suspended;
                    if (suspended)
                    {
                        Log.Verbose(LogModule.Host, "Process " + process.ProcessName + " is suspended - ignoring it");
                        continue;
                    }

                    result.Value = true;
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Host, "Unknown error getting process details: " + ex.Message);
                    continue;
                }

                // Stops at the first process that counts as running. A process that throws, for
                // example because it has exited, is skipped.
                break;
            }

            Log.Verbose(LogModule.Host, string.Format("Found total {0} processes, any running: {1}", processes.Count(), result.Value));
            return result;
        }

        public DefaultResponse CloseProcess(UtilsGetProcessRunningArgs args)
        {
            Core.Common.Library.TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {
                // Each matching process is asked to close gracefully first. Only those where
                // GracefulClose returns false are force-closed.
                var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(args.Name))
                    .Where(process => { return ApplicationCloser.GracefulClose(process) == false; })
                    .ToList();

                foreach (Process process in processes)
                    ApplicationCloser.ForceClose(process);
            });

            // Returns Success at once, before closing has been attempted.
            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        public UtilsGetFileIconResponse GetFileIcon(UtilsGetFileIconArgs args)
        {
            try
            {
                // Requests the icon bitmap at size 72.
                var data = ShellIcon.GetIconBitmapBits(args.FileName, 72);

                // On 64-bit Windows, a null result is retried with file-system redirection
                // disabled, so that paths under the system folder resolve to the native 64-bit
                // files.
                if ((data == null) && Environment.Is64BitOperatingSystem)
                {
                    // Try again this time w/Wow64 Redirection off
                    var wow64RedirectionValue = IntPtr.Zero;

                    if (Wow64.Wow64DisableWow64FsRedirection(ref wow64RedirectionValue))
                    {
                        try
                        {
                            data = ShellIcon.GetIconBitmapBits(args.FileName, 72);
                        }
                        finally
                        {
                            // Redirection is restored in finally, so this thread does not stay
                            // unredirected if the retry throws.
                            Wow64.Wow64RevertWow64FsRedirection(wow64RedirectionValue);
                        }
                    }
                }

                return new UtilsGetFileIconResponse
                {
                    Response = EResponse.Success,
                    BitmapData = data
                };
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Host, string.Format("Error getting file icon for {0}: {1}", args.FileName, ex.Message));
            }

            // Reached only when an exception was logged. A null icon without an exception still
            // returns Success with null data.
            return new UtilsGetFileIconResponse
            {
                Response = EResponse.Error,
                BitmapData = null
            };
        }
    }
}
