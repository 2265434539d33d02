/*
 * Holds what is needed to run one installer: the package id, the installer file, its install
 * settings, and a file lock that this context owns. Arguments, environment variables and the
 * signature rule are read straight through from InstallInfo. Cancellation is signalled both as a
 * flag and through the Cancelled observable. CleanUp deletes the installer file and then releases
 * the lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalrotia.Common.Guards;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Reactive;
using Dalrotia.Spotlight.Bootstrapper.Reactive.Subjects;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    public sealed class InstallationContext : IRunContext, IDisposable
    {
        private readonly IFileLockHandle _fileLock;
        private readonly Subject<InstallationContext> _cancellation = new Subject<InstallationContext>();

        public InstallationContext(ApplicationPackageInfo package, IFileLockHandle fileLock, FileInfo file)
        {
            PackageId = Guard.NotNull(package, nameof(package)).PackageId;
            _fileLock = Guard.NotNull(fileLock, nameof(fileLock));
            InstallInfo = Guard.NotNull(package.InstallInfo, nameof(InstallInfo));
            File = Guard.NotNull(file, nameof(file));
            Optional = package.Optional;
            Cancelled = _cancellation;
        }

        public string PackageId { get; }
        public FileInfo File { get; }
        public InstallInfo InstallInfo { get; }
        public bool Optional { get; }
        public string Arguments => InstallInfo.Arguments;
        public Dictionary<string, string> EnvironmentVariables => InstallInfo.EnvironmentVariables;
        public SignatureCheckInfo SignatureCheck => InstallInfo.SignatureCheckInfo;
        public bool IsCancelled { get; private set; }
        public Dalrotia.Spotlight.Bootstrapper.Reactive.IObservable<InstallationContext> Cancelled { get; }

        public void Cancel()
        {
            IsCancelled = true;
            // The flag is set before subscribers are notified, so they already see IsCancelled as
            // true; each call emits again.
            _cancellation.OnNext(this);
        }

        public void CleanUp()
        {
            // Deletion failures are ignored so that the lock below is still released.
            try
            {
                File.Delete();
            }
            catch
            {
                // ignored
            }

            Dispose();
        }

        public void Dispose()
        {
            _fileLock?.Dispose();
        }
    }
}
