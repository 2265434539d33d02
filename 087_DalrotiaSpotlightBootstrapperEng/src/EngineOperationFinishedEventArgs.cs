/*
 * Carries the outcome of an engine operation to Finished subscribers. Both public constructors
 * funnel into the private one, so every instance has a result, a restart flag, a verification
 * result and an optional failed component id.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;

namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
    public class EngineOperationFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Fixes the result to VerificationFailed with no restart, keeping the specific
        /// verification result.
        /// </summary>
        public EngineOperationFinishedEventArgs(VerificationResult verificationResult, string failedComponentId = null)
            : this(EngineOperationResult.VerificationFailed, false, verificationResult, failedComponentId)
        { }
        /// <summary>
        /// Used for every non-verification outcome, so VerificationResult is always Success here.
        /// </summary>
        public EngineOperationFinishedEventArgs(EngineOperationResult engineOperationResult, bool restartRequired = false, string failedComponentId = null)
            : this(engineOperationResult, restartRequired, VerificationResult.Success, failedComponentId) { }

        private EngineOperationFinishedEventArgs(EngineOperationResult engineOperationResult, bool restartRequired, VerificationResult verificationResult, string failedComponentId)
        {
            this.EngineOperationResult = engineOperationResult;
            this.RestartRequired = restartRequired;
            VerificationResult = verificationResult;
            FailedComponentId = failedComponentId;
        }

        public bool RestartRequired { get; }

        public EngineOperationResult EngineOperationResult { get; }

        public VerificationResult VerificationResult { get; }

        public string FailedComponentId { get; }
    }
}
