/*
 * Checks two queues of the bootstrapper engine. The first is the application executor, which turns
 * each package into an installation context and hands it to the install scheduler. The second is
 * the download scheduler, whose Started and Finished events report each download. Both tests build
 * the container with Start and then register their own collaborators over the engine's, so calls
 * end in objects that only record what they receive. The Downloader here never finishes on its
 * own; a test raises its completion with Complete, which fixes the exact order of cancel, enqueue
 * and completion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.FileDownloader;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIoc;
using Xunit;

namespace Dalrotia.Spotlight.Tests
{
    public partial class BootstrapperJobsTests
    {
        [Fact] // An optional package whose installer fails its signature check does not hold up the packages after it
        public void PackageAfterAnOptionalPackageWithABadSignatureIsStillInstalled()
        {
            var container = Start("Action=Install", "Silent=true", "AcceptEula=true");
            var installs = new Installs();
            container.RegisterInstance<IBundledInstallerProvider>(new Bundled());
            // The context factory fails only for opt, as a failed signature check would.
            container.RegisterInstance<IInstallationContextFactory>(new SignedUnless("opt"));
            container.RegisterInstance<IInstallScheduler>(installs);
            ApplicationPackageInfo Package(string id, bool optional) => new ApplicationPackageInfo
            {
                PackageId = id, Optional = optional, DownloadInfo = new DownloadInfo(new Uri("http://localhost/" + id + ".exe"), 0), InstallInfo = new InstallInfo()
            };

            // opt comes first, so spotlight is queued only if the executor moves on after opt's
            // onError.
            container.Resolve<IApplicationExecutor>().Enqueue(Package("opt", true), Package("spotlight", false));

            // opt never reaches the install scheduler, and the failure does not stop the package
            // after it.
            Assert.Equal(new[] { "spotlight" }, installs.Queued);
        }

        [Fact] // A download enqueued right after a cancel waits for the cancelled one and then completes
        public void DownloadEnqueuedAfterCancelCompletes()
        {
            var container = Start("Action=Install", "Silent=true", "AcceptEula=true");
            var downloaders = new List<Downloader>();
            // Each downloader the scheduler asks for is appended to downloaders in creation order.
            container.RegisterInstance<IDownloaderFactory>(new Downloaders(downloaders));
            var scheduler = container.Resolve<IDownloadScheduler>();
            var finished = new List<string>();
            var folders = new List<DirectoryInfo>();
            // Records file name and final state, e.g. "first.exe Cancelled"; Segments.Last() of
            // the URI is the file name.
            scheduler.Finished += (s, e) => finished.Add(e.DownloadInfo.DownloadUris.Single().Segments.Last() + " " + e.State);
            // Keeps each download's destination folder so the finally can delete it.
            scheduler.Started += (s, e) => folders.Add(e.DownloadContext.Destination);
            try
            {
                scheduler.Enqueue(new DownloadInfo(new Uri("http://localhost/first.exe"), 0));
                // Cancel is issued while first.exe is running: its downloader has not reported
                // anything yet.
                scheduler.Cancel();
                // Enqueued before the cancelled download has reported, which is the case under
                // test.
                scheduler.Enqueue(new DownloadInfo(new Uri("http://localhost/second.exe"), 0));
                downloaders[0].Complete(CompletedState.Cancelled); // the downloader reports the cancel later, from its own task
                // Last() is the newest downloader, the one made for second.exe; its Succeeded
                // shows up as Success in the Finished state.
                downloaders.Last().Complete(CompletedState.Succeeded);

                // The order matters: the cancelled download must finish before the second one.
                Assert.Equal(new[] { "first.exe Cancelled", "second.exe Success" }, finished);
            }
            finally
            {
                // Deletes each destination recursively, whether or not the assertions passed.
                folders.ForEach(f => f.Delete(true));
            }
        }

        private sealed class Bundled : IBundledInstallerProvider
        {
            /// <summary>
            /// Points at {id}_installer.exe in the temp folder; this class never creates the file.
            /// </summary>
            public FileInfo GetBundledInstaller(string packageId, string customFileName, InstallerType installerType) =>
                new FileInfo(Path.Combine(Path.GetTempPath(), packageId + "_installer.exe"));
        }

        // Stands for the installer's signature check: every package but the named one verifies.
        private sealed class SignedUnless : IInstallationContextFactory, IFileLockHandle
        {
            /// <summary>
            /// Package id whose context creation fails.
            /// </summary>
            private readonly string _unsigned;
            public SignedUnless(string unsigned) { _unsigned = unsigned; }
            public void Create(ApplicationPackageInfo package, FileInfo file, Action<InstallationContext> onContextCreated, Action onError)
            {
                // Calls onError before Create returns, so the executor sees the failure inside its
                // own call. Other packages get a context that uses this object as file lock
                // handle, and its Dispose does nothing.
                if (package.PackageId == _unsigned) onError();
                else onContextCreated(new InstallationContext(package, this, file));
            }
            public void Dispose() { }
        }

        private sealed class Installs : IInstallScheduler
        {
            /// <summary>
            /// Package ids in the order the executor queued them.
            /// </summary>
            public readonly List<string> Queued = new List<string>();
            public bool IsBusy() => Queued.Any();
            /// <summary>
            /// Records the id only; no installer is run.
            /// </summary>
            public void Enqueue(InstallationContext installationContext) => Queued.Add(installationContext.PackageId);
            public void ClearQueue() { }
            public void TerminateCurrent(TimeSpan gracefulTimeout) { }
            public event EventHandler<Bootstrapper.Engine.Execution.Installation.StartedEventArgs> Started { add { } remove { } }
            public event EventHandler<InstallationFinishedEventArgs> Finished { add { } remove { } }
            public event EventHandler<InstallationFinishedEventArgs> Retrying { add { } remove { } }
        }

        private sealed class Downloaders : IDownloaderFactory
        {
            /// <summary>
            /// The caller's list, shared so the test can reach each downloader after the scheduler
            /// made it.
            /// </summary>
            private readonly List<Downloader> _made;
            public Downloaders(List<Downloader> made) { _made = made; }
            public IFileDownloader Create()
            {
                var downloader = new Downloader();
                _made.Add(downloader);
                return downloader;
            }
        }

        private sealed class Downloader : IFileDownloader
        {
            private Uri _source;
            private string _target;
            public event EventHandler<DownloadFileProgressChangedArgs> DownloadProgressChanged { add { } remove { } }
            public event EventHandler<DownloadFileCompletedArgs> DownloadFileCompleted;
            public event EventHandler<DownloadRetryInitiatedArgs> DownloadRetryInitiated { add { } remove { } }
            public long BytesReceived => 0;
            public long TotalBytesToReceive => 0;
            public double? DownloadSpeed => null;
            public TimeSpan? RemainingTime => null;
            /// <summary>
            /// Only remembers source and target; no bytes move and no event fires until Complete.
            /// </summary>
            public void DownloadFileAsync(Uri source, string fileName) { _source = source; _target = fileName; }
            /// <summary>
            /// The target is the directory plus the URI's last segment, e.g. second.exe.
            /// </summary>
            public void DownloadFileAsyncPreserveServerFileName(Uri source, string directory) => DownloadFileAsync(source, Path.Combine(directory, source.Segments.Last()));
            public void CancelDownloadAsync() { }
            public void InvalidateCache(Uri source) { }
            public void Dispose() { }
            /// <summary>
            /// Raises the completion the scheduler waits for, with the given state, the remembered
            /// target and source, zero duration and byte counts, and null as the last argument.
            /// </summary>
            public void Complete(CompletedState state) =>
                DownloadFileCompleted?.Invoke(this, new DownloadFileCompletedArgs(state, _target, _source, TimeSpan.Zero, 0, 0, null));
        }
    }
}
