/*
 * Repeats an uninstall for as long as the configuration retry policy says the result should be
 * retried, and raises UninstallationFinished only for the final result. Each attempt gets a new
 * uninstaller from the factory for the context's UninstallInfo, plus an UninstallerRunner. That
 * runner listens for the uninstaller's finished event, unsubscribes on the first one, and passes
 * the context and result back to OnUninstallationFinished.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using IRetryPolicy = Dalrotia.Spotlight.Bootstrapper.Engine.Configuration.IRetryPolicy;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Uninstallation
{
    public class RetryingUninstaller : IApplicationUninstaller
    {
        private readonly IRetryPolicy _retryPolicy;
        private readonly Func<UninstallInfo, IApplicationUninstaller> _uninstallerFactory;

        public event EventHandler<UninstallationFinishedEventArgs> UninstallationFinished;

        public RetryingUninstaller(IRetryPolicy retryPolicy, Func<UninstallInfo, IApplicationUninstaller> uninstallerFactory)
        {
            _retryPolicy = retryPolicy;
            _uninstallerFactory = uninstallerFactory;
        }

        public void Start(IUninstallationContext context)
        {
            new UninstallerRunner(_uninstallerFactory(context.UninstallInfo), context, OnUninstallationFinished).Start();
        }

        private void OnUninstallationFinished(IUninstallationContext context, UninstallationFinishedEventArgs args)
        {
            if (_retryPolicy.ShouldRetry(args.OperationResult))
            {
                // No attempt count is kept here, so when retrying stops is decided entirely by
                // ShouldRetry.
                Start(context);
                return;
            }

            UninstallationFinished?.Invoke(this, args);
        }

        private class UninstallerRunner
        {
            private readonly IApplicationUninstaller _uninstaller;
            private readonly IUninstallationContext _context;
            private readonly Action<IUninstallationContext, UninstallationFinishedEventArgs> _onCompleted;

            public UninstallerRunner(IApplicationUninstaller uninstaller,
                IUninstallationContext context,
                Action<IUninstallationContext, UninstallationFinishedEventArgs> onCompleted)
            {
                _uninstaller = uninstaller;
                _context = context;
                _onCompleted = onCompleted;
                // Subscribing in the constructor, before Start, means a finish raised during Start
                // itself is still caught.
                _uninstaller.UninstallationFinished += OnUninstallationFinished;
            }

            public void Start()
            {
                _uninstaller.Start(_context);
            }

            private void OnUninstallationFinished(object sender, UninstallationFinishedEventArgs e)
            {
                // Unsubscribing first keeps one runner from reporting the same uninstaller twice.
                _uninstaller.UninstallationFinished -= OnUninstallationFinished;
                _onCompleted(_context, e);
            }
        }
    }
}
