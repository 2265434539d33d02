/*
 * Runs each verification from the info factory against the given packages and reduces them to one
 * result. For each info, the verifier factory picks a verifier, which is run and its result
 * logged. A missing verifier or any exception becomes a general verification error instead of
 * propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Verification
{
    [ExportEx(typeof(IVerification))]
    public class Verification : IVerification
    {
        private readonly IVerifierFactory _verifierFactory;

        private readonly IVerificationInfoFactory _verificationInfoFactory;

        private readonly ILogger _logger;

        public Verification(IVerifierFactory verifierFactory, IVerificationInfoFactory verificationInfoFactory, ILogger<Verification> logger)
        {
            _verifierFactory = verifierFactory;
            _logger = logger;
            _verificationInfoFactory = verificationInfoFactory;
        }

        public VerificationResult Run(IEnumerable<PackageInfo> packageInfos)
        {
            // LINQ evaluates lazily, so First stops at the first non-success result and later
            // verifications never run. For results Success, X and Y, X is returned and Y's
            // verifier is not called. With no infos, or all Success, the result is Success.
            return _verificationInfoFactory.Create().
                Select(v => TryVerify(v, packageInfos)).
                Where(verificationResult => verificationResult != VerificationResult.Success).
                DefaultIfEmpty(VerificationResult.Success).
                First();
        }

        private VerificationResult TryVerify(IVerificationInfo verification, IEnumerable<PackageInfo> packageInfos)
        {
            try
            {
                return Verify(verification, packageInfos);
            }
            catch (Exception exception)
            {
                // A null verification concatenates an empty type name, so logging itself does not
                // throw.
                _logger.Error(exception, "Verification failed due to exception in " + verification?.GetType().Name);
                return VerificationResult.GeneralVerificationError;
            }
        }

        private VerificationResult Verify(IVerificationInfo verification, IEnumerable<PackageInfo> packageInfos)
        {
            var verifier = _verifierFactory.GetVerifier(verification);
            if (verifier == null)
            {
                // TryVerify catches this and returns GeneralVerificationError.
                throw new InvalidOperationException($"Verifier {verification} could not be found");
            }

            var result = verifier.Verify(verification, packageInfos);
            _logger.Info($"Verification result for {verification}: {result}");
            return result;
        }
    }
}
