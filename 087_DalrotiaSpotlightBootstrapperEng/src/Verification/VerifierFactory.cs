/*
 * Chooses a verifier for a verification info from the injected set. The first verifier in
 * enumeration order whose Supports returns true wins. If none match, the result is null, which
 * Verification turns into an error.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Common.Guards;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Verification
{
    [ExportEx(typeof(IVerifierFactory))]
    public class VerifierFactory : IVerifierFactory
    {
        private readonly IEnumerable<IVerifier> _verifiers;

        public VerifierFactory(IEnumerable<IVerifier> verifiers)
        {
            _verifiers = Guard.NotNull(verifiers, nameof(verifiers));
        }

        public IVerifier GetVerifier(IVerificationInfo verificationInfo)
        {
            return _verifiers?.FirstOrDefault(verifier => verifier.Supports(verificationInfo));
        }
    }
}
