// Added: the parts of the host program that no first-commit SystemSpeedup file declares, written from their callers
// (the Optimizer's host program, 037, holds the earlier forms).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Dalrotia.SystemSpeedup.Core.Host.Services;

namespace Dalrotia.SystemSpeedup.Service
{
    public partial class HostServiceContext
    {
        /// <summary>Waits until a scanner or repair service reports it is no longer busy (polled, 60 ms apart).</summary>
        private void WaitForCancelation(object p)
        {
            if (p is ScannerService scanner)
                scanner.WaitForQueryResult(scanner.GetStatus, 60);
            if (p is RepairService repair)
                repair.WaitForQueryResult(repair.GetStatus, 60);
        }
    }
}

namespace Dalrotia.Optimizer.Common.Tools.FileAuthentication
{
    /// <summary>Locks the given files against replacement and checks that each carries a signature of one of the given organisations.</summary>
    internal sealed class AssemblyLoadVerifier : IDisposable
    {
        private readonly string[] _subjects;
        private readonly List<FileStream> _locks = new List<FileStream>();

        public AssemblyLoadVerifier(AppDomain domain, string processName, string[] subjects) { _subjects = subjects; }

        public bool LockAndVerifyAssemblies(IEnumerable<string> fileNames)
        {
            foreach (var file in fileNames)
            {
                try
                {
                    _locks.Add(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read));
                    var subject = new X509Certificate2(X509Certificate.CreateFromSignedFile(file)).Subject;
                    if (!_subjects.Any(s => subject.IndexOf("O=" + s, StringComparison.OrdinalIgnoreCase) >= 0 || subject.IndexOf("O=\"" + s, StringComparison.OrdinalIgnoreCase) >= 0))
                        return false;
                }
                catch (Exception) { return false; }
            }
            return true;
        }

        public void Dispose() => _locks.ForEach(l => l.Dispose());
    }
}
