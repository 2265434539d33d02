/*
 * Removes the fallback updater synchronously inside StartAsync. It logs the result code and sends
 * it to the event tracker as text, maps it to an engine result, and raises Finished once before
 * returning.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Services.FallbackUpdater
{
    [DryIocAttributes.ExportEx(typeof(IActionService), DryIocAttributes.IfAlreadyExported.AppendNotKeyed)]
    internal sealed class RemoveFallbackUpdaterService : IActionService
    {
        private readonly IFallbackUpdater _fallbackUpdater;
        private readonly IEventTracker _eventTracker;
        private readonly ILogger _logger = LoggerFactory.GetLogger<RemoveFallbackUpdaterService>();

        public RemoveFallbackUpdaterService(IFallbackUpdater fallbackUpdater, IEventTracker eventTracker)
        {
            _fallbackUpdater = fallbackUpdater;
            _eventTracker = eventTracker;
        }

        public event EventHandler<EngineOperationFinishedEventArgs> Finished;
        public event EventHandler<OverallProgressChangedEventArgs> ProgressChanged;
        public BootstrapperAction Action { get { return BootstrapperAction.RemoveFallbackUpdater; } }

        public void StartAsync()
        {
            _logger.Info("Starting fallback updater removing");
            var fallbackUpdaterResult = _fallbackUpdater.Uninstall();
            _logger.Info(string.Format("Fallback updater removing completed with {0}", fallbackUpdaterResult));
            _eventTracker.FallbackUpdaterUninstall(fallbackUpdaterResult.ToString());
            // Success maps to Success, and every other result code maps to Error. This differs
            // from registration, which maps failures to FailWithNotify.
            EngineOperationResult result =
                (fallbackUpdaterResult == FallbackUpdaterResultCode.Success)
                    ? EngineOperationResult.Success
                    : EngineOperationResult.Error;
            // The handler is copied to a local first, so a subscriber that detaches between the
            // null check and the call cannot cause a null invocation.
            var finished = Finished;
            if (finished != null)
            {
                finished(this, new EngineOperationFinishedEventArgs(result));
            }
        }
    }
}
