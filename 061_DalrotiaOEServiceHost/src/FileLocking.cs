// File locking and start-up assembly verification of the service host, which the first commit
// calls (Program, ContinuingFilesLocker, RecursiveDirectoryFilesLocker, ApplicationInstaller, Updater) but lacks.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Dalrotia.OE.ServiceHost.CertificateTools;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>Locks a fixed list of files; subclasses decide how failures are handled.</summary>
    public abstract class FilesLocker : IDisposable
    {
        private readonly Dictionary<string, FileLockHandle> locks = new Dictionary<string, FileLockHandle>();

        protected FilesLocker(ReadOnlyCollection<string> filesPath)
        {
            FilesPath = filesPath;
        }

        protected ReadOnlyCollection<string> FilesPath { get; }

        public abstract void LockAll();

        protected void Lock(string filePath)
        {
            if (!locks.ContainsKey(filePath))
            {
                locks.Add(filePath, FileLockHandle.SetReadAccess(filePath));
            }
        }

        public void Dispose()
        {
            foreach (var handle in locks.Values)
            {
                handle.Release();
            }

            locks.Clear();
        }
    }
}

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Locks the host's own files and checks them before anything else is loaded: a file with a known hash must match it
    /// (SHA-512), every other existing file must carry the publisher's Authenticode signature. Missing files are skipped.
    /// </summary>
    public class AssemblyLoadVerifier : IAssemblyLoadVerifier, IDisposable
    {
        private readonly IEnumerable<string> files;
        private readonly IDictionary<string, string> hashes;
        private readonly Dictionary<string, FileLockHandle> locks = new Dictionary<string, FileLockHandle>();
        private readonly HashSet<string> verified = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public AssemblyLoadVerifier(AppDomain domain, IEnumerable<string> files, IDictionary<string, string> hashes)
        {
            this.files = files;
            this.hashes = hashes;
            domain.UnhandledException += (sender, args) => Dispose();
        }

        public bool LockAndVerifyAssemblies()
        {
            var existing = files.Where(File.Exists).ToList();
            foreach (var file in existing.Where(f => !locks.ContainsKey(f)))
            {
                locks.Add(file, FileLockHandle.SetReadAccess(file));
            }

            foreach (var file in existing)
            {
                if (!Verify(file))
                {
                    LoggerFacade.GetCurrentClassLogger().Error("Verification failed for " + file);
                    return false;
                }

                verified.Add(file);
            }

            return true;
        }

        public bool IsVerifiedFile(string path)
        {
            return verified.Contains(path) || (File.Exists(path) && Verify(path));
        }

        private bool Verify(string file)
        {
            string expectedHash;
            if (hashes.TryGetValue(file, out expectedHash))
            {
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var sha = SHA512.Create())
                {
                    return BitConverter.ToString(sha.ComputeHash(stream)) == expectedHash;
                }
            }

            try
            {
                return new AuthenticodeVerifier().VerifySignature(file, KnownCommonNames.Dalrotia).IsSuccessful;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // WinVerifyTrust is not on this system: the file is not verified.
                return false;
            }
        }

        public void Dispose()
        {
            foreach (var handle in locks.Values)
            {
                handle.Release();
            }

            locks.Clear();
        }
    }
}
