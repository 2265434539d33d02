/*
 * Immutable per-patch record of a scan. It holds the patch, bulletin and Q-number names, the
 * install state with a note, detection test results, a PatchSpecifier and a severity. It also
 * holds a deploy id, custom, replaced and rescan flags, and two lists of RegistryIndicator
 * entries. The internal constructor copies each argument into a read-only field, and getters
 * return them; lists are stored by reference.
 */
using System.Collections.Generic;

namespace ST.Engines.Interop.Patch
{
    public sealed class ReportablePatch
    {
        readonly string _bulletinName;

        readonly long _deployId;

        readonly InstallState _installState;

        readonly string _installStateNote;

        readonly bool _isCustomPatch;

        readonly bool _isReplacedByAnotherPatch;

        readonly bool _isRescanItem;

        readonly PatchDetectionTestResults _patchDetectionTestResults;

        readonly string _patchName;

        /// <summary>
        /// The same PatchSpecifier object the producer passed in, not a copy.
        /// </summary>
        readonly PatchSpecifier _patchSpecifier;

        /// <summary>
        /// Filled from the qnumber string parameter; this is plain text, not a QNumber object.
        /// </summary>
        readonly string _qNumber;

        readonly SeverityLevel _severityLevel;

        readonly IReadOnlyList<RegistryIndicator> _calvavexPatchRegistryIndicator;

        readonly IReadOnlyList<RegistryIndicator> _systemPatchRegistryIndicator;

        /// <summary>
        /// Argument order is not field order: isRescanItem and deployId follow qnumber, and the two
        /// indicator lists come last, calvavex first and then system.
        /// </summary>
        internal ReportablePatch(string bulletinName, InstallState installState, string installStateNote, bool isCustomPatch, PatchDetectionTestResults patchDetectionTestResults, string patchName, PatchSpecifier patchSpecifier, string qnumber, bool isRescanItem, long deployId, bool isReplacedByAnotherPatch, SeverityLevel severityLevel, IReadOnlyList<RegistryIndicator> calvavexPatchRegistryIndicator, IReadOnlyList<RegistryIndicator> systemPatchRegistryIndicator)
        {
            _bulletinName = bulletinName;
            _installState = installState;
            _installStateNote = installStateNote;
            _isCustomPatch = isCustomPatch;
            _patchDetectionTestResults = patchDetectionTestResults;
            _patchName = patchName;
            _patchSpecifier = patchSpecifier;
            _qNumber = qnumber;
            _isRescanItem = isRescanItem;
            _deployId = deployId;
            _isReplacedByAnotherPatch = isReplacedByAnotherPatch;
            _severityLevel = severityLevel;
            _calvavexPatchRegistryIndicator = calvavexPatchRegistryIndicator;
            _systemPatchRegistryIndicator = systemPatchRegistryIndicator;
        }

        public string BulletinName
        {
            get { return _bulletinName; }
        }

        public long DeployId
        {
            get { return _deployId; }
        }

        public InstallState InstallState
        {
            get { return _installState; }
        }

        public string InstallStateNote
        {
            get { return _installStateNote; }
        }

        public bool IsCustomPatch
        {
            get { return _isCustomPatch; }
        }

        public bool IsReplacedByAnotherPatch
        {
            get { return _isReplacedByAnotherPatch; }
        }

        public bool IsRescanItem
        {
            get { return _isRescanItem; }
        }

        public PatchDetectionTestResults PatchDetectionTestResults
        {
            get { return _patchDetectionTestResults; }
        }

        public string PatchName
        {
            get { return _patchName; }
        }

        public PatchSpecifier PatchSpecifier
        {
            get { return _patchSpecifier; }
        }

        public string QNumber
        {
            get { return _qNumber; }
        }

        public SeverityLevel SeverityLevel
        {
            get { return _severityLevel; }
        }

        /// <summary>
        /// Same element type as SystemPatchRegistryIndicator; the two lists are kept apart and
        /// never merged here.
        /// </summary>
        public IReadOnlyList<RegistryIndicator> CalvavexPatchRegistryIndicator
        {
            get { return _calvavexPatchRegistryIndicator; }
        }

        public IReadOnlyList<RegistryIndicator> SystemPatchRegistryIndicator
        {
            get { return _systemPatchRegistryIndicator; }
        }
    }
}
