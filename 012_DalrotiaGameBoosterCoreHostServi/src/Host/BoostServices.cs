// Added: the boost state and the boost/restore of a game (IBoostStateService and IBoostService have no
// implementation in the first commit), written from their callers: StartGameService and the games view model.
using System;
using System.Collections.Generic;
using System.ComponentModel;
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

    /// <summary>Boost: the settings' Boost section says which boostable services run (here: the ping improvement).</summary>
    public class BoostService : IBoostService
    {
        private int _progress;

        [Dependency]
        public ISettingsService SettingsService { get; set; }
        [Dependency]
        public IBoostStateService BoostStateService { get; set; }
        [Dependency]
        public INetworkService NetworkService { get; set; }

        public event ProgressChangedEventHandler ProgressChanged;

        public int GetProgress() => _progress;

        public BoostResponse Boost(Game game, string shutdownBlockReason = "")
        {
            BoostStateService.BoostedGame = game;
            BoostStateService.UpdateBoostState(BoostState.PreGameBoosting);
            Progress(0);
            if (SettingsService.IsSettingSet(SettingsSections.Boost, BoostKeys.ImproveNetwork, DefaultValue.No))
                NetworkService.ImprovePing();
            Progress(100);
            BoostStateService.UpdateBoostState(BoostState.PreGameBoosted);
            return new BoostResponse { Response = EResponse.Ok };
        }

        public DefaultResponse Restore(Game game, bool appIsShutingDown = false)
        {
            BoostStateService.UpdateBoostState(BoostState.Restoring, appIsShutingDown);
            NetworkService.RestorePingSettings();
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
