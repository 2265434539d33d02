/*
 * Starts the tray application by running a Windows scheduled task named by ProductDefinitions.
 * Stops it by killing the processes whose name matches the tray executable. Both methods catch and
 * log every exception, so callers such as SpotlightOpener carry on when starting or stopping
 * fails.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine;
using System;
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using global::DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core;

[ExportEx(typeof(ISpotlightSysTray))]
public class SpotlightSysTray : ISpotlightSysTray
{
    private readonly IWindowsTaskScheduler _scheduler;
    private readonly ILogger _logger;
    private readonly IProcessFactory _processFactory;

    #region Construction

    public SpotlightSysTray(IWindowsTaskScheduler scheduler, ILogger<SpotlightSysTray> logger, IProcessFactory processFactory)
    {
        _scheduler = scheduler;
        _logger = logger;
        _processFactory = processFactory;
    }

    #endregion

    #region ISpotlightSysTray Members

    public void Start()
    {
        try
        {
            // Reading the task name may load the product label on first use; a failure there is
            // caught here together with task failures.
            _scheduler.RunTask(ProductDefinitions.InstallerSystrayAutoStartTask);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to start Spotlight SysTray");
        }
    }

    public void Stop()
    {
        try
        {
            _logger.Debug("Stopping Spotlight SysTray");

            // Process names carry no extension: "Foo.Spotlight.Systray.Application.exe" becomes
            // "Foo.Spotlight.Systray.Application".
            var systrayProcessName = Path.GetFileNameWithoutExtension(ProductDefinitions.SystrayFileName);
            var systrayProcesses = _processFactory.GetByName(systrayProcessName);

            // All kills run inside the one try, so a throw from one process stops the remaining
            // kills and is logged once.
            systrayProcesses.ForEach(process =>
            {
                _logger.Debug($"Stopping systray process {process.Id}");

                process.Kill();
            });
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to stop Spotlight SysTray");
        }
    }

    #endregion
}
