// The calls of IStartupGuardService (the tray's guard, 080) that StartupGuardService.cs declares and no
// first-commit file implements, written over its own helpers (the guard list in StartupGuardItems and 068's
// StartupGuard, which the boot optimizer of Speedup.dll fills through Analyze).
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class StartupGuardService
    {
        public DefaultResponse Disconnect() => new DefaultResponse { Response = EResponse.Ok };

        /// <summary>Takes the current startup entries as the guarded state (or, with UpdateChangesOnly, stores only what changed).</summary>
        public DefaultResponse RememberCurrentState(StartupGuardRememberCurrentStateArgs args)
        {
            var backend = GetBackend();
            if (Suspended || backend == null)
                return new DefaultResponse { Response = Suspended ? EResponse.Ok : EResponse.Failed };
            var guard = Analyze(backend, args.SessionId, args.UpdateChangesOnly && ReadStartupStateFromDb());
            if (guard.CompareMode)
                UpdateStartupStateInDb();
            else
                WriteStartupStateToDb();
            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>The entries added or changed since the remembered state; none while guarding is off.</summary>
        public StartupGuardGetChangesResponse GetChanges(StartupGuardGetChangesArgs args)
        {
            var response = new StartupGuardGetChangesResponse();
            var backend = GetBackend();
            if (Suspended || backend == null || !GuardOptimizedEntriesEnabled() || !ReadStartupStateFromDb())
                return response;
            response.Items = Analyze(backend, args.SessionId, true).GetChanges()
                .Select(i => new StartupGuardItem { State = i.State, OldState = i.OldState, Name = i.Name, Type = i.TypeStr, Location = i.Location })
                .ToList();
            return response;
        }

        private Library.StartupGuard Analyze(IBootOptimizerBackend backend, int sessionId, bool compare)
        {
            var guard = GetStartupGuard();
            guard.SessionId = sessionId;
            guard.BootOptimizer = backend;
            guard.AreOptimizedGuarded = GuardOptimizedEntriesEnabled();
            guard.CompareMode = compare;
            backend.Analyze(guard, sessionId);
            return guard;
        }
    }
}
