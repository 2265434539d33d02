/*
 * Keeps a bootstrapper session, an id paired with an action, as two values in the shared registry
 * store so that later runs can pick it up. Updater runs and the migration, uninstaller and
 * fallback-updater actions reuse a stored pair when both values load, and every other action
 * writes a fresh one. Values that are read successfully are cached in fields, and Clear deletes
 * both registry values.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
	[ExportEx(typeof(ISessionInfoStorage), IfAlreadyExported.AppendNotKeyed)]
	public sealed class SessionInfoStorage : ISessionInfoStorage
	{
		private const string SessionIdValueName = "SessionId";
		private const string ActionValueName = "Action";

		private readonly IRunModeProvider _runModeProvider;
		private readonly IProgramOptions _programOptions;
		private readonly ICommonDalrotiaRegistry _registry;
		private readonly ILogger _logger;

		private string _sessionId;
		private BootstrapperAction? _action;

		public SessionInfoStorage(
			IRunModeProvider runModeProvider, 
			IProgramOptions programOptions, 
			ICommonDalrotiaRegistry registry,
			ILogger<SessionInfoStorage> logger)
		{
			_runModeProvider = runModeProvider;
			_programOptions = programOptions;
			_registry = registry;
			_logger = logger;
		}

		public bool TryGet(out SessionInfo storedValue)
		{
			return TryLoadSessionInfo(out storedValue);
		}

		public SessionInfo GetOrAdd()
		{
			// For example, a PerformMigration run whose registry holds both values returns the
			// stored id. If either value is missing or unparsable, it creates and stores a new
			// pair, as any other action always does.
			return _runModeProvider.RunMode == RunMode.Updater
				|| _programOptions.Action == BootstrapperAction.PerformMigration
				|| _programOptions.Action == BootstrapperAction.RegisterUninstaller
				|| _programOptions.Action == BootstrapperAction.RegisterFallbackUpdater
				|| _programOptions.Action == BootstrapperAction.RemoveFallbackUpdater
				? (TryLoadSessionInfo(out SessionInfo sessionInfo) ? sessionInfo : CreateAndStoreSessionInfo())
				: CreateAndStoreSessionInfo();
		}

		public void Clear()
		{
			_registry.Delete(SessionIdValueName);
			_registry.Delete(ActionValueName);
		}

		private bool TryLoadSessionInfo(out SessionInfo sessionInfo)
		{
			// The field is assigned only when the read returns non-null, so a missing value is
			// read again on the next call.
			var sessionId = _sessionId ?? (_sessionId = _registry.Read(SessionIdValueName, null));
			var action = _action ?? (_action = GetBootstrapperAction());
			if (sessionId == null || action == null)
			{
				sessionInfo = null;
				return false;
			}

			sessionInfo = new SessionInfo(sessionId, action.Value);
			return true;
		}

		private BootstrapperAction? GetBootstrapperAction()
		{
			try
			{
				var storedActionValueName = _registry.Read(ActionValueName, null);
				// Enum.Parse throws on a name that matches no member, and the catch turns that
				// into null, so a bad stored action reads as no session.
				return storedActionValueName != null 
					? (BootstrapperAction?) Enum.Parse(typeof(BootstrapperAction), storedActionValueName) 
					: null;
			}
			catch (Exception e)
			{
				_logger.Error(e, "Failed to fetch Bootstrapper Action");
				return null;
			}
		}

		private SessionInfo CreateAndStoreSessionInfo()
		{
			// The "N" format gives 32 hex digits without hyphens. The action is written by name so
			// that GetBootstrapperAction can parse it back.
			var sessionInfo = new SessionInfo(Guid.NewGuid().ToString("N"), _programOptions.Action);
			SaveSessionInfo(sessionInfo);
			return sessionInfo;
		}

		private void SaveSessionInfo(SessionInfo sessionInfo)
		{
			_registry.Write(SessionIdValueName, sessionInfo.SessionId);
			_registry.Write(ActionValueName, sessionInfo.Action.ToString());
		}
	}
}
