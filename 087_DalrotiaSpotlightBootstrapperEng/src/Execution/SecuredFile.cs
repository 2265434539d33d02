/*
 * Checks a file's Authenticode signature and runs a caller-supplied action only when the check
 * passes, both while a handle from FileLockHandle.SetReadAccess is held on the file. The expected
 * signer is the single common name from the context's SignatureCheck when one is given, and
 * otherwise the KnownCommonNames.Dalrotia set. A failed check is logged with its error, trust
 * check result and last Win32 error, then reported to the event tracker, and Run returns false
 * without calling the action.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using AuthenticodeVerificationResult = Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools.AuthenticodeVerificationResult;
using SignatureCheckInfo = Dalrotia.Spotlight.Bootstrapper.Engine.Configuration.SignatureCheckInfo;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
    [ExportEx(typeof(ISecuredFile))]
    internal sealed class SecuredFile : ISecuredFile
    {
        private readonly IAuthenticodeVerifier _authenticodeVerifier;
        private readonly IEventTracker _eventTracker;
        private readonly ILogger _logger = LoggerFactory.GetLogger<SecuredFile>();

        public SecuredFile(IEventTracker eventTracker)
            : this(AuthenticodeVerifierFactory.Create(), eventTracker)
        {
        }

        internal SecuredFile(IAuthenticodeVerifier authenticodeVerifier, IEventTracker eventTracker)
        {
            _authenticodeVerifier = authenticodeVerifier;
            _eventTracker = eventTracker;
        }

        public bool Run(IRunContext context, Action action)
        {
            var fileName = context.File.FullName;
            using (FileLockHandle.SetReadAccess(fileName))
            {
                var verificationResult = VerifySignature(fileName, context.SignatureCheck);
                if (!verificationResult.IsSuccessful)
                {
                    TrackAuthenticodeError(fileName, verificationResult);

                    return false;
                }

                // The action runs inside the using block, so the handle is released only after it
                // returns, covering the span between verification and start.
                action();

                return true;
            }
        }

        private AuthenticodeVerificationResult VerifySignature(string filePath, SignatureCheckInfo signatureCheckInfo)
        {
            if (signatureCheckInfo != null)
            {
                // A configured check replaces the default names rather than adding to them: only
                // its ValidCommonName is accepted.
                return _authenticodeVerifier.VerifySignature(filePath, new[] { signatureCheckInfo.ValidCommonName });
            }

            return _authenticodeVerifier.VerifySignature(filePath, KnownCommonNames.Dalrotia);
        }

        private void TrackAuthenticodeError(string filePath, AuthenticodeVerificationResult verificationResult)
        {
            _logger.Warn(
                $"Signature verification failed for \"{filePath}\"' ({verificationResult.Error}, trust check result: {verificationResult.TrustCheckResult}, last win32 error: {verificationResult.LastWin32Error}).");

            // The tracker receives the three verification values as strings from ToString,
            // followed by the file path.
            _eventTracker.AppSignatureError(
                verificationResult.Error.ToString(),
                verificationResult.TrustCheckResult.ToString(),
                verificationResult.LastWin32Error.ToString(),
                filePath);
        }
    }
}
