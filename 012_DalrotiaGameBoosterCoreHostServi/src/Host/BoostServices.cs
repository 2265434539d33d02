// Added: the boost state and the boost/restore of a game (IBoostStateService and IBoostService have no
// implementation in the first commit), written from their callers: StartGameService and the games view model.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Dalrotia.GameBooster.Core.Contracts;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.Core.Host.Services
{
    public class BoostStateService : IBoostStateService
    {
        private BoostState _state = BoostState.NotBoosted;

        [Dependency]
        public IUnityContainer Container { get; set; }

        public Game BoostedGame { get; set; }
        public bool AppIsShuttingDown { get; set; }
        public event EventHandler BoostStateChanged;

        public BoostStateResponse GetBoostState() => new BoostStateResponse
        {
            Response = EResponse.Ok, BoostState = _state, BoostedGame = BoostedGame, BoostedGameName = BoostedGame?.Name,
            SomethingToRestore = _state != BoostState.NotBoosted && _state != BoostState.Restored && _state != BoostState.PostGameRestored
        };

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

        public event ProgressChangedEventHandler ProgressChanged;

        public int GetProgress() => _progress;

        public BoostResponse Boost(Game game, string shutdownBlockReason = "")
        {
            BoostStateService.BoostedGame = game;
            BoostStateService.UpdateBoostState(BoostState.PreGameBoosting);
            Progress(0);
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
            Progress(100);
            BoostStateService.UpdateBoostState(BoostState.PreGameBoosted);
            return new BoostResponse { Response = EResponse.Ok };
        }

        public DefaultResponse Restore(Game game, bool appIsShutingDown = false)
        {
            BoostStateService.UpdateBoostState(BoostState.Restoring, appIsShutingDown);
            NetworkService.RestorePingSettings();
            PowerProfileService.RestorePowerProfile();
            // Restore settings page: closed apps come back never ("0"), after the game ("1") or when the app exits ("2").
            var restoreApps = SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.Restore, Key = "RestoreApps", Default = Defaults.RestoreApps }).Value;
            if (restoreApps == "1" || (restoreApps == "2" && appIsShutingDown))
                BackgroundApplicationService.RestoreApps();
            ShutdownBlockService.RemoveShutdownBlock();
            BoostStateService.BoostedGame = null;
            BoostStateService.UpdateBoostState(BoostState.PostGameRestored, appIsShutingDown);
            return new DefaultResponse { Response = EResponse.Ok };
        }

        public DefaultResponse Cancel() => Restore(BoostStateService.BoostedGame);

        private void Progress(int percent)
        {
            _progress = percent;
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percent, null));
        }
    }
}
