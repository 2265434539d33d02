/*
 * Guards the program's own files: it opens a handle on each listed file under the application base
 * directory and then checks the file's Authenticode signature. The handles are kept in a
 * dictionary keyed by the name they were requested under. When the AppDomain later loads an
 * assembly whose bare file name is a key, that handle is released and the entry dropped. An
 * unhandled exception or Dispose releases every handle still held. LockAndVerifyAssemblies is
 * meant to run before those assemblies load, so the files checked are still held open when they
 * are loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication
{
    public class AssemblyLoadVerifier : IDisposable
    {
        /// <summary>
        /// Names relative to the base directory. A name with no file there is skipped by the
        /// locking step but still passed to the signature check.
        /// </summary>
        private readonly ReadOnlyCollection<string> assemblies = new
            ReadOnlyCollection<string>(new List<string>
            {
                "Dalrotia.SystemSpeedup.Core.Client.Services.dll",
                "Dalrotia.SystemSpeedup.Core.Common.ErrorReporter.exe",
                "Dalrotia.SystemSpeedup.Core.Common.Library.dll",
                "Dalrotia.SystemSpeedup.Core.Common.Starter.exe",
                "Dalrotia.SystemSpeedup.Core.Common.Updater.exe",
                "Dalrotia.SystemSpeedup.Core.Common.UserShell.dll",
                "Dalrotia.SystemSpeedup.Core.Host.Database.dll",
                "Dalrotia.SystemSpeedup.Core.Host.Interfaces.dll",
                "Dalrotia.SystemSpeedup.Core.Host.Library.dll",
                "Dalrotia.SystemSpeedup.Core.Host.Services.dll",
                "Dalrotia.SystemSpeedup.Core.IPBBConnector.dll",
                "Dalrotia.SystemSpeedup.Core.Defrag.dll",
                "Dalrotia.SystemSpeedup.Core.Services.Interface.dll",
                "Dalrotia.SystemSpeedup.Infrastructure.Common.dll",
                "Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface.dll",
                "Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes.dll",
                "Dalrotia.SystemSpeedup.Infrastructure.Database.dll",
                "Dalrotia.SystemSpeedup.Infrastructure.Database.SQLite.dll",
                "Dalrotia.SystemSpeedup.Infrastructure.Exception.dll",
                "Dalrotia.SystemSpeedup.Infrastructure.Presentation.ViewModel.dll",
                "Dalrotia.SystemSpeedup.Infrastructure.Wpf.dll",
                "Dalrotia.SystemSpeedup.SpeedupService.exe",
                "Dalrotia.SystemSpeedup.SpeedupServiceInstaller.exe",
                "Dalrotia.SystemSpeedup.Tools.exe",
                "Dalrotia.SystemSpeedup.UI.Application.exe",
                "Dalrotia.SystemSpeedup.UI.Common.dll",
                "Dalrotia.SystemSpeedup.UI.Resources.dll",
                "Dalrotia.SystemSpeedup.UI.ServiceProfiler.exe",
                "Dalrotia.SystemSpeedup.UI.Styles.Standard.dll",
                "Dalrotia.SystemSpeedup.UI.Systray.exe",
                "Dalrotia.SystemSpeedup.UI.ViewModels.dll",
                "Dalrotia.SystemSpeedup.UI.Views.dll",
                "Dalrotia.SystemSpeedup.UI.HelpOverlay.exe",
                "QuaneTo.exe",
                "RegHelper.dll",
                "Speedup.dll",
                "7z.dll",
                "AARKRFA.dll",
            });

        /// <summary>
        /// OnAssemblyLoad matches only the bare file name, so an entry keyed by a path with
        /// directories stays until UnlockAssemblies or Dispose.
        /// </summary>
        private readonly Dictionary<string, FileLockHandle> lockedAssemblies = new Dictionary<string, FileLockHandle>();

        public AssemblyLoadVerifier(AppDomain domain)
        {
            domain.UnhandledException += OnUnhandledException;
            domain.AssemblyLoad += OnAssemblyLoad;
        }

        /// <summary>
        /// The form the programs call with their own file list (full paths): those files are locked and checked as
        /// above, by the signer's key; the organisation names are not needed for that.
        /// </summary>
        public AssemblyLoadVerifier(AppDomain domain, string processName, string[] organisations) : this(domain)
        {
        }

        /// <summary>
        /// Every file is locked before any is verified. Dictionary.Add throws ArgumentException on
        /// a repeated name, so a duplicate or a second call throws, because UnlockAssemblies
        /// releases handles but keeps the entries.
        /// </summary>
        public bool LockAndVerifyAssemblies()
        {
            LockAssemblies(assemblies);
            return AreSignaturesValid(assemblies);
        }

        public bool LockAndVerifyAssemblies(IEnumerable<string> files)
        {
            // Materialised once so a lazy sequence is enumerated a single time for both passes.
            var list = files.ToList();
            LockAssemblies(list);
            return AreSignaturesValid(list);
        }

        /// <summary>
        /// Checks the signature without locking. With appendBaseDir false, fileName is used as
        /// given.
        /// </summary>
        public bool VerifyAssembly(string fileName, bool appendBaseDir = true)
        {
            return IsSignatureValid(new AuthenticodeVerifier(), fileName, appendBaseDir);
        }

        public void UnlockAssemblies()
        {
            // Releases handles without removing entries.
            foreach (var lockedAssembly in lockedAssemblies)
            {
                lockedAssembly.Value.Release();
            }
        }

        /// <summary>
        /// Frees the handles when the domain is about to fail.
        /// </summary>
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            UnlockAssemblies();
        }

        private void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Reduces the loaded location to its file name, for example C:\App\RegHelper.dll to
            // RegHelper.dll, for the key lookup.
            var fileName = Path.GetFileName(args.LoadedAssembly.Location);
            if (!lockedAssemblies.ContainsKey(fileName))
            {
                return;
            }

            // Released once loaded, then removed so UnlockAssemblies does not release it again.
            lockedAssemblies[fileName].Release();
            lockedAssemblies.Remove(fileName);
        }

        private void LockAssemblies(IEnumerable<string> assembliesToCheck)
        {
            foreach (var file in assembliesToCheck)
            {
                // Gives C:\App\7z.dll for base C:\App\ and 7z.dll. Path.Combine returns an
                // absolute second argument unchanged, so full paths also work.
                var assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
                if (!File.Exists(assemblyPath))
                {
                    // A missing file only logs a warning. It gets no handle.
                    Log.Warning(LogModule.Any, "File locking failed for " + assemblyPath);
                    continue;
                }

                lockedAssemblies.Add(file, FileLockHandle.CreateWithReadAccess(assemblyPath));
            }
        }

        private bool AreSignaturesValid(IEnumerable<string> assembliesToCheck)
        {
            var verifier = new AuthenticodeVerifier();
            // All stops at the first failure, so later files are neither checked nor logged. One
            // verifier serves the whole list.
            return assembliesToCheck.All(assemblyFileName => IsSignatureValid(verifier, assemblyFileName, true));
        }

        private bool IsSignatureValid(IAuthenticodeVerifier authenticodeVerifier, string fileName, bool appendBaseDir)
        {
            var path = appendBaseDir ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName) : fileName;
            var verificationOk = authenticodeVerifier.VerifyDalrotiaSignature(path);
            if (!verificationOk)
            {
                // Failure is reported through the log and the return value, not an exception.
                Log.Fatal(LogModule.Any, "Signature verification failed for " + path);
                return false;
            }

            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit Dispose path releases the handles.
            if (!disposing)
            {
                return;
            }

            UnlockAssemblies();
        }
    }
}
