/*
 * Prepares an installation context for a downloaded installer on a background thread. Required
 * certificates are installed first, and each failure is only logged. Then the file is locked for
 * read access and its Authenticode signature is checked. If either step fails, the failure is
 * tracked, the lock is released and onError runs; otherwise onContextCreated receives a new
 * InstallationContext that owns the still-held lock. Both callbacks run on the background thread,
 * not on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    [ExportEx(typeof(IInstallationContextFactory))]
    public class InstallationContextFactory : IInstallationContextFactory
    {
        private readonly IAuthenticodeVerifier _authenticodeVerifier;
        private readonly IEventTracker _eventTracker;
        private readonly ITaskRunner _taskRunner;
        private readonly ICertificateInstaller _certificateInstaller;
        private readonly IFileLocker _fileLocker;
        private readonly ILogger _logger = LoggerFactory.GetLogger<InstallationContextFactory>();
        private ILogger Logger { get; } = LoggerFactory.GetLogger<InstallationContextFactory>();

        /// <summary>
        /// Public constructor that builds the default verifier through AuthenticodeVerifierFactory;
        /// the internal overload takes a verifier as a parameter instead.
        /// </summary>
        public InstallationContextFactory(
            IEventTracker eventTracker,
            ITaskRunner taskRunner,
            ICertificateInstaller certificateInstaller,
            IFileLocker fileLocker)
            : this(eventTracker, taskRunner, certificateInstaller, fileLocker, AuthenticodeVerifierFactory.Create())
        {
        }

        internal InstallationContextFactory(
            IEventTracker eventTracker,
            ITaskRunner taskRunner,
            ICertificateInstaller certificateInstaller,
            IFileLocker fileLocker,
            IAuthenticodeVerifier authenticodeVerifier)
        {
            _authenticodeVerifier = authenticodeVerifier;
            _eventTracker = eventTracker;
            _taskRunner = taskRunner;
            _certificateInstaller = certificateInstaller;
            _fileLocker = fileLocker;
        }

        public void Create(
            ApplicationPackageInfo package,
            FileInfo file,
            Action<InstallationContext> onContextCreated,
            Action onError)
        {
            // Create returns before any of this runs, and results arrive only through the two
            // callbacks.
            _taskRunner.RunOnBackgroundThread(() =>
            {
                EnsureRequiredCertificatesAreInstalled(package.InstallInfo.RequiredCertificates);

                // Null means the file could not be locked or failed verification; in both cases no
                // lock is left held.
                var fileLock = LockAndVerify(file, package.InstallInfo);
                if (fileLock == null)
                {
                    onError();
                    return;
                }

                // Ownership of the lock passes to the context, so whoever receives it must dispose
                // it or call CleanUp to release the file.
                onContextCreated(new InstallationContext(package, fileLock, file));
            });
        }

        /// <summary>
        /// Returns the held lock only when both locking and verification succeed; otherwise it
        /// returns null with the failure already tracked.
        /// </summary>
        private IFileLockHandle LockAndVerify(FileSystemInfo file, OperationInfo installInfo)
        {
            IFileLockHandle fileLock;
            try
            {
                fileLock = _fileLocker.SetReadAccess(file.FullName);
            }
            catch
            {
                // A file that cannot be locked is reported as an unreadable executable, and
                // verification is never attempted.
                var verificationResult = new AuthenticodeVerificationResult(AuthenticodeError.ErrorCannotReadExecutablePath);
                TrackAuthenticodeError(file.FullName, verificationResult);
                return null;
            }

            try
            {
                var verificationResult = VerifySignature(file.FullName, installInfo.SignatureCheckInfo);
                if (verificationResult.IsSuccessful)
                {
                    return fileLock;
                }

                TrackAuthenticodeError(file.FullName, verificationResult);
            }
            catch (Exception e)
            {
                // An exception carries no verification result, so only its message is tracked,
                // with empty trust and win32 fields.
                _eventTracker.AppSignatureError(e.Message, string.Empty, string.Empty, file.FullName);
            }

            // Reached after a failed verification or an exception; the lock is released so the
            // file is not left held.
            fileLock.Dispose();
            return null;
        }

        private AuthenticodeVerificationResult VerifySignature(string filePath, SignatureCheckInfo signatureCheckInfo)
        {
            // Without a SignatureCheckInfo the default KnownCommonNames.Dalrotia list applies.
            // Otherwise only the single configured common name is accepted.
            return _authenticodeVerifier.VerifySignature(filePath,signatureCheckInfo == null ? KnownCommonNames.Dalrotia : new[] { signatureCheckInfo.ValidCommonName });
        }

        /// <summary>
        /// Logs a warning and sends the same three verification fields, as strings, to the event
        /// tracker.
        /// </summary>
        private void TrackAuthenticodeError(string filePath, AuthenticodeVerificationResult verificationResult)
        {
            _logger.Warn($"Signature verification failed for \"{filePath}\"' ({verificationResult.Error}, trust check result: {verificationResult.TrustCheckResult}, last win32 error: {verificationResult.LastWin32Error}).");
            _eventTracker.AppSignatureError(
                verificationResult.Error.ToString(),
                verificationResult.TrustCheckResult.ToString(),
                verificationResult.LastWin32Error.ToString(),
                filePath);
        }

        private void EnsureRequiredCertificatesAreInstalled(IEnumerable<CertificateInfo> certificates)
        {
            // A missing certificate list just means there is nothing to install.
            if (certificates == null)
            {
                return;
            }

            foreach (var certificateInfo in certificates)
            {
                try
                {
                    _certificateInstaller.EnsureInstalled(certificateInfo.Certificate, certificateInfo.StoreName);
                }
                catch (Exception e)
                {
                    // TryGetSubject keeps the warning itself from throwing; if the subject can't
                    // be read, it is left out of the message.
                    Logger.Warn("Failed to install certificate " + (certificateInfo.Certificate.TryGetSubject(out var subject) ? subject : string.Empty) + "': " + e.Message);
                }
            }
        }
    }
}
