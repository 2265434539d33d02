/*
 * Repairs packages through the shared deployment flow. Repair starts the engine operation and
 * detects the given packages. It logs what is installed and what needs repair, and refreshes
 * uninstaller registration for the installed packages. It then either finishes at once or deploys
 * only the packages that need repair, leaving completion to the inherited event handlers.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring;
using Dalrotia.Spotlight.Bootstrapper.Engine.Registration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Common.Guards;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine;

[ExportEx(typeof(IRepairEngine))]
public class RepairEngine(
    IInstallPackageInfoComparer packageInfoComparer,
    IDetector detector,
    IApplicationExecutor applicationExecutor,
    IEventTracker eventTracker,
    IUninstallerRegistrar uninstallerRegistrar,
    IClock clock,
    IOverallProgress overallProgress,
    ILogger<RepairEngine> logger)
    : InstallationEngineBase(packageInfoComparer, detector, eventTracker, logger, applicationExecutor, uninstallerRegistrar, overallProgress, clock), IRepairEngine
{
    public void Repair(IEnumerable<PackageInfo> packageInfos)
    {
        StartOperation();
        var packages = DetectPackages(packageInfos.NotNull(nameof(packageInfos)));
        Logger.Info($"Packages already installed: {packages.AllInstalled.ToCommaSeparatedIds()}");
        Logger.Info($"Packages to repair: {packages.ApplicationsToRepair.ToCommaSeparatedIds()}");
        // Registration is refreshed for every installed package, before and independent of whether
        // anything needs repair.
        UpdateUninstallerRegistration(packages.AllInstalled, UninstallerRegistrar.RegisterUninstaller);

        // With nothing to repair, the operation succeeds immediately without a restart, and no
        // deployment starts.
        if (!packages.ApplicationsToRepair.Any())
        {
            Logger.Info("No packages to repair.");
            FinishOperation(new EngineOperationFinishedEventArgs(EngineOperationResult.Success, false));
            return;
        }

        StartApplicationDeploy(packages, packageStorage => packageStorage.ApplicationsToRepair);
    }
}
