/*
 * Pre-uninstall step that waits for running processes of the Fallback Updater executable to exit.
 * It finds processes by the service's executable path, wraps their handles in wait handles and
 * waits up to 20 seconds for all of them. It returns true when none were running or all exited,
 * and false on timeout or an exception; both outcomes are only logged.
 */
using System;
using System.Linq;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using Microsoft.Win32.SafeHandles;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater
{
    [ExportEx(typeof(IPreUninstallAction))]
    internal sealed class WaitForBlockingProcessesAction : IPreUninstallAction
    {
        private readonly ILogger _logger = LoggerFactory.GetLogger<WaitForBlockingProcessesAction>();
        private readonly IProcessFactory _processFactory;
        private readonly IWindowsService _windowsService;

        public WaitForBlockingProcessesAction(IProcessFactory processFactory, IWindowsService windowsService)
        {
            _processFactory = processFactory;
            _windowsService = windowsService;
        }

        public bool Invoke()
        {
            try
            {
                var waitHandles = _processFactory.GetByExecutableFilePath(_windowsService.ExecutablePath)
                    .Select(p => new ProcessWaitHandle(p.Handle)).Cast<WaitHandle>().ToArray();
                // No matching process means nothing blocks the uninstall.
                if (!waitHandles.Any())
                {
                    _logger.Info("No blocking process found");
                    return true;
                }

                var timeout = TimeSpan.FromSeconds(20);
                _logger.Info($"Waiting for {waitHandles.Length} blocking process(es) to exit within {timeout}");
                // WaitAll also throws when given more than 64 handles; that case ends in the catch
                // and returns false.
                if (WaitHandle.WaitAll(waitHandles, timeout))
                {
                    _logger.Info("All blocking processes have exited");
                    return true;
                }

                _logger.Warn($"Not all blocking processes have exited after {timeout}");
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Failed to wait for blocking processes to exit");
            }

            return false;
        }

        private class ProcessWaitHandle : WaitHandle
        {
            public ProcessWaitHandle(IntPtr handle)
            {
                // Because ownsHandle is false, disposing this wait handle does not close the
                // process handle.
                SafeWaitHandle = new SafeWaitHandle(handle, false);
            }
        }
    }
}
