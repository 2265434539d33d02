/*
 * Installs an update package, at most one at a time. ApplyUpdate takes an interlocked flag and
 * holds a read lock on the package. It checks the package's signature and that its product version
 * exceeds the running version, then launches the package as a process. The flag stays set while
 * the installer runs. It is released if validation fails, if starting throws, or when the process
 * exits.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Dalrotia.OE.ServiceHost.CertificateTools;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof (IUpdater))]
    public class Updater : IUpdater, IDisposable
    {
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        //0 = false, 1 = true
        private int updateRunning;
        private IProcess installProcess;
        private bool disposed;

        [ImportingConstructor]
        public Updater(IProcess installProcess)
        {
            this.installProcess = installProcess;
        }

        public void ApplyUpdate(string pathToPackage, string parameters)
        {
            // A second call while an update is running returns at once without touching the
            // package.
            if (!TrySetUpdateRunningLock())
                return;

            // The read lock covers both validation and launch. It is released once Start returns,
            // not when the installer exits.
            using (FileLockHandle.SetReadAccess(pathToPackage))
            {
                if (IsValidPackage(pathToPackage))
                    StartInstaller(pathToPackage, parameters);
                else
                    ResetUdpateRunningLock();
            }
        }

        private bool TrySetUpdateRunningLock()
        {
            // CompareExchange swaps 0 for 1 atomically and returns the previous value, so only the
            // caller that saw 0 proceeds.
            if (System.Threading.Interlocked.CompareExchange(ref updateRunning, 1, 0) == 0)
                return true;

            logger.Value.Warn("An update is already running.");
            return false;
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
                installProcess.StartInfo = new ProcessStartInfo(pathToPackage, parameters);
                installProcess.EnableRaisingEvents = true;
                // EnableRaisingEvents must be true for Exited to fire, and the exit handler is
                // what releases the running flag after a successful start.
                installProcess.Exited += InstallProcessOnExited;
                installProcess.Start();

                logger.Value.Debug("Install process started (PID {0})", installProcess.Id);
            }
            catch (Exception ex)
            {
                logger.Value.Error(ex, "Error while starting installing package {0} {1}", pathToPackage, parameters);
                ResetUdpateRunningLock();
            }
        }

        private void InstallProcessOnExited(object sender, EventArgs eventArgs)
        {
            // Released before the null check, so an exit after disposal still leaves the flag
            // cleared.
            ResetUdpateRunningLock();

            if (installProcess == null)
                return;

            var duration = installProcess.ExitTime - installProcess.StartTime;
            logger.Value.Error("Launcher update exited unexpected! Setup exit code {0} (Duration: {1}).", installProcess.ExitCode, duration);
        }

        private bool HasValidFileSignature(string path)
        {
            // For example, a signed service with an unsigned package returns false, while an
            // unsigned service accepts any package.
            IProcessAuthenticator processAuthenticator = new ProcessAuthenticator(true);

            // Only check the signature if the iris client is not unsigned (dev case - like every file in this case is unsigned)
            return !processAuthenticator.VerifyFileSignature(GetType().Assembly.Location) ||
                   processAuthenticator.VerifyFileSignature(path);
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "This call site is trusted.")]
        private bool IsVersionHigherThanCurrent(string pathToPackage)
        {
            Version version;
            // A product version string that VersionHelper cannot parse makes the package invalid.
            if (!VersionHelper.TryParse(FileVersionInfo.GetVersionInfo(pathToPackage).ProductVersion, out version))
                return false;

            var currentVersion = OeProductInfo.Instance.CurrentVersion;
            // The comparison is strictly greater, so a 2.3.0 package is rejected when 2.3.0 is
            // already running.
            return version > currentVersion;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Disposes only when the injected process implements IDisposable. The field is
                    // then nulled, so the exit handler returns early afterwards.
                    if (installProcess as IDisposable != null)
                    {
                        ((IDisposable)installProcess).Dispose();
                        installProcess = null;
                    }
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
