/*
 * Installs a downloaded update package, with at most one installation running at a time. An int
 * flag changed through Interlocked acts as the lock. ApplyUpdate takes the lock, checks the
 * package's signature and that its version is higher than the current one, and then starts the
 * installer process. The lock is released when the package is rejected, when starting fails, when
 * an exception escapes, or when the installer process exits.
 */
using System;
using System.Diagnostics;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class Updater : IUpdater, IDisposable
    {
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private IProcess installProcess;
        /// <summary>
        /// 0 means idle and 1 means an update is in progress; the flag is only changed through
        /// Interlocked.
        /// </summary>
        private int updateRunning;
        private bool disposed;

        public Updater(IProcess installProcess)
        {
            this.installProcess = installProcess;
        }

        public void ApplyUpdate(string pathToPackage, string parameters = " /install /quiet /norestart")
        {
            // A concurrent or repeated call while an installation runs returns without doing
            // anything, apart from a warning in the log.
            if (TrySetUpdateRunningLock())
            {
                try
                {
                    // The checks and the installer start both happen inside the FileLocker scope,
                    // which ends once the process is started, not when it exits.
                    using (FileLocker.Lock(pathToPackage))
                    {
                        if (IsValidPackage(pathToPackage))
                        {
                            StartInstaller(pathToPackage, parameters);
                        }
                        else
                        {
                            ResetUdpateRunningLock();
                        }
                    }
                }
                catch
                {
                    // Any exception, such as an unparsable package version, releases the lock
                    // before it is rethrown, so later updates are not blocked.
                    ResetUdpateRunningLock();
                    throw;
                }
            }
        }

        private bool TrySetUpdateRunningLock()
        {
            // CompareExchange writes 1 only if the value was 0, and it returns the previous value,
            // so only one caller can see 0.
            if (System.Threading.Interlocked.CompareExchange(ref updateRunning, 1, 0) != 0)
            {
                logger.Value.Warn("An update is already running.");
                return false;
            }

            return true;
        }

        private void ResetUdpateRunningLock()
        {
            System.Threading.Interlocked.Exchange(ref updateRunning, 0);
        }

        private bool IsValidPackage(string pathToPackage)
        {
            if (!HasValidFileSignature(pathToPackage))
            {
                logger.Value.Error("The package {0} is not signed.", pathToPackage);
                return false;
            }

            if (!IsVersionHigherThanCurrent(pathToPackage))
            {
                logger.Value.Error("The package {0} file version is not higher than the actual version.", pathToPackage);
                return false;
            }

            return true;
        }

        private void StartInstaller(string pathToPackage, string parameters)
        {
            logger.Value.Debug("Start installing package {0} {1}", pathToPackage, parameters);

            try
            {
                this.installProcess.StartInfo = new ProcessStartInfo(pathToPackage, parameters);
                this.installProcess.EnableRaisingEvents = true;
                // The lock stays held for the whole lifetime of the installer and is released only
                // here, on exit.
                this.installProcess.Exited += (sender, args) =>
                {
                    ResetUdpateRunningLock();
                };
                this.installProcess.Start();

                logger.Value.Debug("Install process started.");
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Error while starting installing package {0} {1}", pathToPackage, parameters);
                // A failed start is logged rather than thrown, and the lock is freed.
                ResetUdpateRunningLock();
            }
        }

        private bool HasValidFileSignature(string path)
        {
            IProcessAuthenticator processAuthenticator = new ProcessAuthenticator(true);

            // skip the package signature check if this assembly itself is not signed
            if (!processAuthenticator.VerifyFileSignature(GetType().Assembly.Location))
            {
                // When the running assembly fails this check, every package passes and only the
                // version comparison is left to reject it.
                return true;
            }

            // always check updated version
            return processAuthenticator.VerifyFileSignature(path);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private bool IsVersionHigherThanCurrent(string pathToPackage)
        {
            var fileVersion = FileVersionInfo.GetVersionInfo(pathToPackage);

            var packageFileVersion = new Version(fileVersion.ProductVersion);
            var currentVersion = OeProductInfo.Instance.Version;

            // An equal version is rejected; only a strictly higher one passes.
            var isHigher = packageFileVersion > currentVersion;
            return isHigher;
        }

        #region Implement dispose pattern
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls harmless.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // free managed resources
                    IDisposable disposable = installProcess as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                        installProcess = null;
                    }
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Dispose managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
