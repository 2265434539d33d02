/*
 * Immutable top-level result of a patch scan. It holds a completion token, the client security
 * identifier, UTC start and end times, and the scanner and content versions with the content
 * revision time. It also holds the scan host's domain and machine names and a collection of
 * per-machine results. Values come only through the internal constructor and are exposed by
 * getters.
 */
using System;
using System.Collections.Generic;

namespace ST.Engines.Interop.Patch
{
    public sealed class ScanResult
    {
        readonly CompletionToken _completionToken;

        /// <summary>
        /// Stored as given; the Utc suffix describes the value the producer passes, and no
        /// conversion happens here.
        /// </summary>
        readonly DateTime _contentRevisionDateTimeUtc;

        readonly Version _contentVersion;

        readonly string _scanClientSecurityIdentifier;

        readonly DateTime _scanEndDateTimeUtc;

        readonly string _scanHostDomainName;

        readonly string _scanHostMachineName;

        /// <summary>
        /// Stored by reference as passed; the per-machine details live in MachineResult.
        /// </summary>
        readonly IReadOnlyCollection<MachineResult> _scannedMachineResults;

        readonly Version _scannerVersion;

        readonly DateTime _scanStartDateTimeUtc;

        /// <summary>
        /// Argument order differs from field order: completion token, client identifier, start,
        /// end, scanner version, content revision time, content version, host domain, host machine,
        /// then machine results.
        /// </summary>
        internal ScanResult(CompletionToken completionToken, string scanClientSecurityIdentifier, DateTime scanStartDateTimeUtc, DateTime scanEndDateTimeUtc, Version scannerVersion, DateTime contentRevisionDateTimeUtc, Version contentVersion, string scanHostDomainName, string scanHostMachineName, IReadOnlyCollection<MachineResult> scannedMachineResults)
        {
            _completionToken = completionToken;
            _scanClientSecurityIdentifier = scanClientSecurityIdentifier;
            _scanStartDateTimeUtc = scanStartDateTimeUtc;
            _scanEndDateTimeUtc = scanEndDateTimeUtc;
            _scannerVersion = scannerVersion;
            _contentRevisionDateTimeUtc = contentRevisionDateTimeUtc;
            _contentVersion = contentVersion;
            _scanHostDomainName = scanHostDomainName;
            _scanHostMachineName = scanHostMachineName;
            _scannedMachineResults = scannedMachineResults;
        }

        public CompletionToken CompletionToken
        {
            get { return _completionToken; }
        }

        public DateTime ContentRevisionDateTimeUtc
        {
            get { return _contentRevisionDateTimeUtc; }
        }

        public Version ContentVersion
        {
            get { return _contentVersion; }
        }

        public string ScanClientSecurityIdentifier
        {
            get { return _scanClientSecurityIdentifier; }
        }

        public DateTime ScanEndDateTimeUtc
        {
            get { return _scanEndDateTimeUtc; }
        }

        public string ScanHostDomainName
        {
            get { return _scanHostDomainName; }
        }

        public string ScanHostMachineName
        {
            get { return _scanHostMachineName; }
        }

        public IReadOnlyCollection<MachineResult> ScannedMachineResults
        {
            get { return _scannedMachineResults; }
        }

        public Version ScannerVersion
        {
            get { return _scannerVersion; }
        }

        public DateTime ScanStartDateTimeUtc
        {
            get { return _scanStartDateTimeUtc; }
        }
    }
}
