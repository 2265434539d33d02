/*
 * Puts an Authenticode signature check in front of the base start: SecuredFile verifies the file
 * and only then invokes the base RunProcess. If verification fails, the callback receives -1 with
 * restarting disallowed and false is returned. The public constructor gets its verifier from
 * AuthenticodeVerifierFactory, while the internal one accepts an injected verifier.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper.Retry;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
    public class SecureRunner : Runner
    {
        private readonly IAuthenticodeVerifier _authenticodeVerifier;
        private readonly IEventTracker _eventTracker;

        public SecureRunner(IExecutableProcess executableProcess, IEventTracker eventTracker, IRetryPolicy retryPolicy)
            : this(AuthenticodeVerifierFactory.Create(), executableProcess, eventTracker, retryPolicy)
        {
        }

        internal SecureRunner(IAuthenticodeVerifier authenticodeVerifier, IExecutableProcess executableProcess, IEventTracker eventTracker, IRetryPolicy retryPolicy)
            : base(executableProcess, retryPolicy)
        {
            _authenticodeVerifier = authenticodeVerifier;
            _eventTracker = eventTracker;
        }

        protected override bool RunProcess(IRunContext context, RunFinishedDelegate onExitCallback)
        {
            // A new SecuredFile is built for each run, sharing this runner's verifier and tracker.
            var securedFile = new SecuredFile(_authenticodeVerifier, _eventTracker);

            // Stays false when verification fails, because the lambda that sets it never runs.
            var isSuccess = false;

            if (!securedFile.Run(context, () =>
            {
                isSuccess = base.RunProcess(context, onExitCallback);
            }))
            {
                onExitCallback(DefaultFailedExitCode, false);
            }

            return isSuccess;
        }
    }
}
