// The boost state and the boost/restore of a game (IBoostStateService and IBoostService have no
// implementation in the first commit), written from their callers: StartGameService and the games view model.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.Core.Host.Services
{
    /// <summary>
    /// Holds the one boost state that BoostService moves through. BoostStateChanged is raised on
    /// every update, even when the state does not change.
    /// </summary>
    public class BoostStateService : IBoostStateService
    {
        /// <summary>
        /// Starts as NotBoosted, so a fresh service reports nothing to restore.
        /// </summary>
        private BoostState _state = BoostState.NotBoosted;

        [Dependency]
        public IUnityContainer Container { get; set; }

        public Game BoostedGame { get; set; }
        public bool AppIsShuttingDown { get; set; }
        public event EventHandler BoostStateChanged;

        /// <summary>
        /// SomethingToRestore is true for every state except NotBoosted, Restored and
        /// PostGameRestored, for example PreGameBoosting or Restoring.
        /// </summary>
        public BoostStateResponse GetBoostState() => new BoostStateResponse
        {
            Response = EResponse.Ok, BoostState = _state, BoostedGame = BoostedGame, BoostedGameName = BoostedGame?.Name,
            SomethingToRestore = _state != BoostState.NotBoosted && _state != BoostState.Restored && _state != BoostState.PostGameRestored
        };

        /// <summary>
        /// Every call overwrites AppIsShuttingDown as well, so a later call without the flag sets
        /// it back to false.
        /// </summary>
        public DefaultResponse UpdateBoostState(BoostState boostState, bool appIsShuttingDown = false)
        {
            _state = boostState;
            AppIsShuttingDown = appIsShuttingDown;
            BoostStateChanged?.Invoke(this, EventArgs.Empty);
            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>The states of every registered IBoostable service.</summary>
        public BoostableStatesResponse GetBoostables() => new BoostableStatesResponse
        {
            Response = EResponse.Ok,
            BoostableStates = Container.Registrations.Where(r => typeof(IBoostable).IsAssignableFrom(r.RegisteredType))
                .Select(r => ((IBoostable)Container.Resolve(r.RegisteredType, r.Name)).GetBoostable()).ToList()
        };
    }

    /// <summary>Boost: the settings' Boost section says which boostable services run (power profile, background apps, ping).</summary>
    public class BoostService : IBoostService
    {
        /// <summary>
        /// Last percentage reported; GetProgress reads it between events.
        /// </summary>
        private int _progress;

        [Dependency]
        public ISettingsService SettingsService { get; set; }
        [Dependency]
        public IBoostStateService BoostStateService { get; set; }
        [Dependency]
        public INetworkService NetworkService { get; set; }
        [Dependency]
        public IPowerProfileService PowerProfileService { get; set; }
        [Dependency]
        public IBackgroundApplicationService BackgroundApplicationService { get; set; }
        [Dependency]
        public IShutdownBlockService ShutdownBlockService { get; set; }
        [Dependency]
        public IRamDiskService RamDiskService { get; set; }

        public event ProgressChangedEventHandler ProgressChanged;

        public int GetProgress() => _progress;

        /// <summary>
        /// Runs in a fixed order. It records the game and PreGameBoosting, optionally blocks
        /// shutdown on the current main window, then applies power profile, background apps and
        /// network, each only when its Boost setting is set, reporting 0, 33, 66 and 100. Only the
        /// RAM disk step decides the response; the other steps' responses are ignored. The state
        /// ends as PreGameBoosted even when the RAM disk fails.
        /// </summary>
        public BoostResponse Boost(Game game, string shutdownBlockReason = "")
        {
            // Set before the state change, so BoostStateChanged handlers already see the game.
            BoostStateService.BoostedGame = game;
            BoostStateService.UpdateBoostState(BoostState.PreGameBoosting);
            Progress(0);
            // An empty reason skips the shutdown block; Restore removes any block later.
            if (!string.IsNullOrEmpty(shutdownBlockReason))
                ShutdownBlockService.CreateShutdownBlock(new ShutdownBlockArgs { HWnd = Process.GetCurrentProcess().MainWindowHandle, Message = shutdownBlockReason });
            if (SettingsService.IsSettingSet(SettingsSections.Boost, BoostKeys.PowerProfile, Defaults.PowerProfile))
                PowerProfileService.ApplyCustomPowerProfile();
            Progress(33);
            if (SettingsService.IsSettingSet(SettingsSections.Boost, BoostKeys.BackgroundApps, Defaults.BackgroundApps))
                BackgroundApplicationService.CloseBackgroundApps(game);
            Progress(66);
            if (SettingsService.IsSettingSet(SettingsSections.Boost, BoostKeys.ImproveNetwork, Defaults.ImproveNetwork))
                NetworkService.ImprovePing();
            // The game's own setting: run it from a RAM disk. Its error is returned once the other options are applied.
            var response = new BoostResponse { Response = EResponse.Ok };
            try
            {
                // A null game skips the RAM disk, and the response stays Ok.
                if (game != null && game.UseRamDisk)
                    response = RamDiskService.CreateRamDisk(new RamDiskArgs.CreateRamDiskArgs { Game = game });
            }
            catch (Exception e) // e.g. no WMI to look for the driver with
            {
                Log.Error(LogModule.DalrotiaGameBooster, "RAM disk: " + e.Message);
                // Any exception from the RAM disk becomes a Fail with BoostError.Unknown instead
                // of propagating, so the boost still finishes.
                response = new BoostResponse { Response = EResponse.Fail, Error = BoostError.Unknown };
            }
            Progress(100);
            BoostStateService.UpdateBoostState(BoostState.PreGameBoosted);
            return response;
        }

        /// <summary>
        /// Ping settings and the power profile are always asked to restore, and their responses are
        /// ignored. Apps then follow the RestoreApps setting, the shutdown block is removed, and
        /// the RAM disk follows RestoreRamDisk if the BoostState section records one.
        /// </summary>
        public DefaultResponse Restore(Game game, bool appIsShutingDown = false)
        {
            BoostStateService.UpdateBoostState(BoostState.Restoring, appIsShutingDown);
            NetworkService.RestorePingSettings();
            PowerProfileService.RestorePowerProfile();
            // Restore settings page: closed apps come back never ("0"), after the game ("1") or when the app exits ("2").
            var restoreApps = SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.Restore, Key = "RestoreApps", Default = Defaults.RestoreApps }).Value;
            // For example, with RestoreApps "2" apps come back only when appIsShutingDown is true;
            // with "0" or any unknown value they stay closed.
            if (restoreApps == "1" || (restoreApps == "2" && appIsShutingDown))
                BackgroundApplicationService.RestoreApps();
            ShutdownBlockService.RemoveShutdownBlock();
            // The RAM disk goes after the game ("0"), when the app exits ("1") or, through the restore task, at shutdown ("2").
            var restoreRamDisk = SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.Restore, Key = "RestoreRamDisk", Default = Defaults.RestoreRamDisk }).Value;
            // No RAM disk step runs unless OptimizedByRamDisk is set.
            if (SettingsService.IsSettingSet(SettingsSections.BoostState, "OptimizedByRamDisk", Defaults.OptimizedByRamDisk))
            {
                // With "2" on a normal restore, nothing is removed here; the restore script is
                // written only on a restore made while the app exits.
                if (restoreRamDisk == "0" || (restoreRamDisk == "1" && appIsShutingDown))
                    RamDiskService.RemoveRamDisk(new RamDiskArgs.RemoveRamDiskArgs { Game = game });
                else if (restoreRamDisk == "2" && appIsShutingDown)
                    RamDiskService.CreateRestoreScriptRamDisk(new RamDiskArgs.RemoveRamDiskArgs { Game = game, SaveChangesToImage = false, SaveChangesToOriginalFolder = false });
            }
            // Cleared before the final update, so handlers see no boosted game once the state is
            // PostGameRestored.
            BoostStateService.BoostedGame = null;
            BoostStateService.UpdateBoostState(BoostState.PostGameRestored, appIsShutingDown);
            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Cancel is a normal restore of the current game, with appIsShutingDown false.
        /// </summary>
        public DefaultResponse Cancel() => Restore(BoostStateService.BoostedGame);

        private void Progress(int percent)
        {
            // Stored before the event is raised, so GetProgress called inside a handler already
            // returns the new value.
            _progress = percent;
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percent, null));
        }
    }
}
