// The parts of the host program that no first-commit SystemSpeedup file declares, written from their callers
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
        private void WaitForCancelation(object service)
        {
            if (service is ScannerService scanner)
                scanner.WaitForQueryResult(scanner.GetStatus, 60);
            if (service is RepairService repair)
                repair.WaitForQueryResult(repair.GetStatus, 60);
        }
    }
}
