// Locks the given files and checks their publisher signatures (FileAuthentication and 011's Program call it; missing from the first commit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrotia.GameBooster.Core.CommonUtils.FileAuthentication
{
    public class AssemblyLoadVerifier : IDisposable
    {
        private readonly AppDomain _domain;
        private readonly string[] _publishers;
        /// <summary>
        /// Streams opened with FileShare.Read stop other processes from writing to, renaming or
        /// deleting these files until Unlock runs.
        /// </summary>
        private readonly List<FileStream> _locks = new List<FileStream>();

        public AssemblyLoadVerifier(AppDomain domain, string processName, string[] publishers)
        {
            _domain = domain;
            _publishers = publishers;
            // An unhandled exception releases the handles; Dispose removes this handler again.
            domain.UnhandledException += OnUnhandledException;
        }

        /// <summary>Opens every existing file for reading without write sharing, then checks all signatures.</summary>
        public bool LockAndVerifyAssemblies(IEnumerable<string> files)
        {
            // Files that do not exist are not locked but are still checked below. files is
            // enumerated twice, so a materialised list keeps both passes on the same items. A file
            // already open for writing elsewhere throws here.
            foreach (var file in files.Where(File.Exists))
                _locks.Add(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read));
            var verifier = new AuthenticodeVerifier();
            foreach (var file in files)
            {
                // Checking stops at the first failure. The handles taken above stay held until
                // Dispose either way.
                if (!verifier.VerifySignature(file, _publishers).IsSuccessful)
                {
                    Log.Error(LogModule.Application, "Signature verification failed for " + file);
                    return false;
                }
            }
            return true;
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e) => Unlock();

        private void Unlock()
        {
            _locks.ForEach(l => l.Dispose());
            _locks.Clear();
        }

        public void Dispose()
        {
            _domain.UnhandledException -= OnUnhandledException;
            Unlock();
        }
    }
}
