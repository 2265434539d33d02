using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ST.Core.Net;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security;

namespace ST.Engines.Interop.Patch {
    /// <summary>
    ///  Defines what should be scanned in a call to <see cref="ScanEngine.Scan(ScanRunParameters)"/>.
    /// </summary>
    /// <remarks>
    /// This object contains all parameters necessary to execute a scan. It is unusual that you would need to access any information on this object after you have executed a scan.
    /// </remarks>
    public sealed class ScanRunParameters {
        /// <summary>
        /// The list-valued fields stay null until they are set. The property setters store copies
        /// as arrays, so later changes to the caller's list are not seen here.
        /// </summary>
        private ActiveDirectoryOrganizationalUnit[] _activeDirectoryOrganizationalUnits;
        private bool _addLocalhostIfNoMachines;
        private CompletionToken _completionToken;
        private DiagnosticTraceFilter _diagnosticTraceFilter;
        private string[] _domainsExcludedFromScan;
        private Credential _globalTargetMachineCredential;
        private string[] _hostNamesExcludedFromScan;
        private IPAddress[] _iPAddressesExcludedFromScan;
        private IPAddressRangeInfo[] _iPAddressRange;
        private IPRange[] _iPAddressRangesExcludedFromScan;
        private int _numberOfThreads;
        private string[] _organizationalUnitsExcludedFromScan;
        private OutputType _scanResultFormat;
        private PatchScanHistoryFilter _patchInstallStateFilter;
        private PatchTypeSeverityFilter[] _patchTypeSeverityFilters;
        private int _pingDelay;
        private int[] _productExcludesByFamilyId;
        private int[] _productExcludesByproductId;
        private int[] _productExcludesByVendorId;
        private int[] _productExcludesByVersionId;
        private int[] _productIncludesByFamilyId;
        private int[] _productIncludesByproductId;
        private int[] _productIncludesByVendorId;
        private int[] _productIncludesByVersionId;
        private bool _reportReplacedPatches;
        private WindowsDomainInfo[] _scanDomains;
        private LocalSubnetInfo _scanEntireLocalSubnet;
        private QNumber[] _scanForQNumbers;
        private QNumber[] _scanIgnoreQNumbers;
        private ScanItemsFilter _scanItemsFilter;
        private string _securityIdentifier;
        private HostedOfflineImage[] _targetMachineHostedOfflineImages;
        private HostNameInfo[] _targetMachinesByHostName;
        private IPAddressInfo[] _targetMachinesByIPAddress;
        private OfflineWorkstationImage[] _targetMachinesByWorkstationOfflineImages;
        private TargetMachineTypeScanFilter _typeOfTargetMachinesToScan;
        private bool _useBrowseOnly;

        /// <summary> Constructs a new <see cref="ScanRunParameters"/> instance and sets the default values. </summary>
        /// <remarks> The default values are PingDelay = 5,
        /// AddLocalhostIfNoMachines = <c>true</c>,
        /// TypeOfTargetMachinesToScan = <see cref="TargetMachineTypeScanFilter.ServersAndWorkstations"/>,
        /// NumberOfThreads = 64,
        /// ScanItemsFilter = <see cref="ScanItemsFilter.ProductListAndPatches"/>,
        /// PatchInstallStateFilter = <see cref="PatchScanHistoryFilter.MissingOnly"/>,
        /// DiagnosticTraceFilter = <see cref="DiagnosticTraceFilter.NoDiagnosticTrace"/>,
        /// ScanResultFormat = <see cref="OutputType.Xml5"/>
        /// </remarks>
        public ScanRunParameters() {
            // The property setters run here, so every default passes the same range checks that
            // apply to values callers set.
            PingDelay = 5;
            AddLocalhostIfNoMachines = true;
            TypeOfTargetMachinesToScan = TargetMachineTypeScanFilter.ServersAndWorkstations;
            NumberOfThreads = 64;
            ScanItemsFilter = ScanItemsFilter.ProductListAndPatches;
            PatchInstallStateFilter = PatchScanHistoryFilter.MissingOnly;
            DiagnosticTraceFilter = DiagnosticTraceFilter.NoDiagnosticTrace;
            ScanResultFormat = OutputType.Xml5;
        }

        /// <summary> Gets or sets the organizational units in Active Directory to scan. </summary>
        /// <remarks> Each specified organizational unit is expanded upon to retrieve its child computers for scanning.
        /// The computers can be server OS or workstation OS. <see cref="TypeOfTargetMachinesToScan"/> property determines that. </remarks>
        /// <value> The organizational units in Active Directory to scan. </value>
        /// <exception cref="ArgumentNullException"> The value is cannot be null. </exception>
        public IReadOnlyList<ActiveDirectoryOrganizationalUnit> ActiveDirectoryOrganizationalUnits {
            get { return _activeDirectoryOrganizationalUnits; }
            set {
                ArgChecker.ThrowIfNull( "ActiveDirectoryOrganizationalUnits", value );
                // ToArray takes a snapshot of the value, so the getter returns the array and not
                // the caller's collection.
                _activeDirectoryOrganizationalUnits = value.ToArray();
            }
        }


        /// <summary> Specifies if the local computer should be added as a scan target if there would be no scan targets. </summary>
        /// <value> <c>true</c> to scan local computer and no other computer in case there are no scan targets; <c>false</c> otherwise. </value>
        public bool AddLocalhostIfNoMachines {
            get { return _addLocalhostIfNoMachines; }
            set { _addLocalhostIfNoMachines = value; }
        }

        /// <summary> Specifies a <see cref="CompletionToken"/> to connect this scan instance so it may be aborted prematurely with another scan instance <see cref="ScanEngine.Cancel">Cancel(ScanMetrics scanMetrics)</see>. </summary>
        /// <value> <see cref="CompletionToken"/> associated with this scan run. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        public CompletionToken CompletionToken {
            get { return _completionToken; }
            set {
                ArgChecker.ThrowIfNull( "CompletionToken", value );
                _completionToken = value;
            }
        }

        /// <summary> Gets or sets a value indicating which messages, if any, are traced within the Bulletin Enumeration Service component. </summary>
        /// <value> The specified <see cref="DiagnosticTraceFilter"/>. </value>
        public DiagnosticTraceFilter DiagnosticTraceFilter {
            get { return _diagnosticTraceFilter; }
            set { _diagnosticTraceFilter = value; }
        }

        /// <summary> Gets or sets the list of domains to exclude from scan. </summary>
        /// <remarks> This list of domains takes priority over the <see cref="ScanDomains"/> property. </remarks>
        /// <value> The list of domains that should not be scanned. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        public IReadOnlyList<string> DomainsExcludedFromScan {
            get { return _domainsExcludedFromScan; }
            set {
                ArgChecker.ThrowIfNull( "DomainsExcludedFromScan", value );
                // Besides rejecting a null list, this also rejects any null or empty element.
                ArgChecker.ThrowIfElementNullOrEmpty( "DomainsExcludedFromScan", value );
                _domainsExcludedFromScan = value.ToArray();
            }
        }


        /// <summary> Gets or sets the global target machine credentials. </summary>
        /// <remarks> Used to override the credentials passed to the ScanEngine.Scan. It should be used for debugging purposes only,
        /// since the custom credentials set for each domain and IP address will take priority over any credential passed here.
        /// So, the credential with lowest set priority for any given machine will be used for that machine. Here is the credential
        /// prioritization outline:
        /// <ol>
        /// <li> Credential set on the domain or IP address </li>
        /// <li> Credential set by this method </li>
        /// <li> Credential glassed to ScanEngine.Scan method </li>
        /// </ol>
        /// </remarks>
        /// <value> The credential to use for accessing all target machines when none of target machines-specific credential is set.</value>
        /// <exception cref="ArgumentNullException"> The value is null. To reset the global target machine credentials pass a new
        /// instance of Credential. </exception>
        public Credential GlobalTargetMachineCredential {
            get { return _globalTargetMachineCredential; }
            set {
                ArgChecker.ThrowIfNull( "GlobalTargetMachineCredential", value );
                _globalTargetMachineCredential = value;
            }
        }


        /// <summary> Gets or sets the list of host names to exclude from scan. </summary>
        /// <remarks> This list of host names takes priority over the <see cref="TargetMachinesByHostName"/> property. </remarks>
        /// <value> The list of host names that should not be scanned. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        public IReadOnlyList<string> HostNamesExcludedFromScan {
            get { return _hostNamesExcludedFromScan; }
            set {
                ArgChecker.ThrowIfNull( "HostNamesExcludedFromScan", value );
                ArgChecker.ThrowIfElementNullOrEmpty( "HostNamesExcludedFromScan", value );
                _hostNamesExcludedFromScan = value.ToArray();
            }
        }

        /// <summary> Gets or sets the list of IP addresses to exclude from scan. </summary>
        /// <remarks> This list of IP addresses takes priority over the <see cref="TargetMachinesByIPAddress"/> property. </remarks>
        /// <value> The list of IP addresses that should not be scanned. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        public IReadOnlyList<IPAddress> IPAddressesExcludedFromScan {
            get { return _iPAddressesExcludedFromScan; }
            set {
                ArgChecker.ThrowIfNull( "IPAddressesExcludedFromScan", value );
                _iPAddressesExcludedFromScan = value.ToArray();
            }
        }

        /// <summary> Gets or sets the list of IP address ranges to scan. </summary>
        /// <value> The list of IP address ranges to scan. </value>
        /// <exception cref="ArgumentNullException"> The value is cannot be null. </exception>
        public IReadOnlyList<IPAddressRangeInfo> IPAddressRange {
            get { return _iPAddressRange; }
            set {
                ArgChecker.ThrowIfNull( "IPAddressRange", value );
                _iPAddressRange = value.ToArray();
            }
        }

        /// <summary> Gets or sets the list of IP address ranges to exclude from scan. </summary>
        /// <remarks> This list of IP address ranges takes priority over the <see cref="TargetMachinesByIPAddress"/> property. </remarks>
        /// <value> The list of IP address ranges that should not be scanned. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        public IReadOnlyList<IPRange> IPAddressRangesExcludedFromScan {
            get { return _iPAddressRangesExcludedFromScan; }
            set {
                ArgChecker.ThrowIfNull( "IPAddressRangesExcludedFromScan", value );
                _iPAddressRangesExcludedFromScan = value.ToArray();
            }
        }

        /// <summary> Gets or sets the number of threads the scan engine will use to perform a scan. Up to 128 thread are allowed. </summary>
        /// <value> The number of threads the scan engine will use to perform a scan. </value>
        /// <exception cref="ArgumentOutOfRangeException"> The value is greater than 128 or less than 0. </exception>
        public int NumberOfThreads {
            get { return _numberOfThreads; }
            set {
                // Accepts values from 0 through 128. The default is 64.
                ArgChecker.ThrowIfNotInRange( "NumberOfThreads", value, 0, 128 );
                _numberOfThreads = value;
            }
        }

        /// <summary> Gets or sets the list of organizational units to exclude from scan. </summary>
        /// <remarks> This list of organizational units takes priority over the <see cref="ActiveDirectoryOrganizationalUnits"/> property. </remarks>
        /// <value> The list of organizational units that should not be scanned. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        public IReadOnlyList<string> OrganizationalUnitsExcludedFromScan {
            get { return _organizationalUnitsExcludedFromScan; }
            set {
                ArgChecker.ThrowIfNull( "OrganizationalUnitsExcludedFromScan", value );
                ArgChecker.ThrowIfElementNullOrEmpty( "OrganizationalUnitsExcludedFromScan", value );
                _organizationalUnitsExcludedFromScan = value.ToArray();
            }
        }

        /// <summary> Gets or sets the scan result format. </summary>
        /// <value> The value specifying the scan result format. </value>
        public OutputType ScanResultFormat {
            get { return _scanResultFormat; }
            set { _scanResultFormat = value; }
        }

        /// <summary> Gets or sets the patch detection details included in the scan results. </summary>
        /// <value> The <see cref="PatchScanHistoryFilter"/> specifying the details included in the scan results. </value>
        public PatchScanHistoryFilter PatchInstallStateFilter {
            get { return _patchInstallStateFilter; }
            set { _patchInstallStateFilter = value; }
        }

        /// <summary> Gets or sets patch types in combination with the severity level to scan for. </summary>
        /// <value> The list of valid combinations of patch types and severity levels. </value>
        /// <exception cref="ArgumentNullException">The value is null.</exception>
        public IReadOnlyList<PatchTypeSeverityFilter> PatchTypeSeverityFilters {
            get { return _patchTypeSeverityFilters; }
            set {
                ArgChecker.ThrowIfNull( "PatchTypeSeverityFilters", value );
                _patchTypeSeverityFilters = value.ToArray();
            }
        }

        /// <summary> Specifies the delay (setting to 0 will bypass the ping delay) in seconds between pinging target machines to see if they are online. </summary>
        /// <value> The delay in seconds between pinging target machines to see if they are online. </value>
        /// <exception cref="ArgumentOutOfRangeException"> The value is greater than 60 or less than 0. </exception>
        public int PingDelay {
            get { return _pingDelay; }
            set {
                // Accepts values from 0 through 60 seconds, and 0 bypasses the ping delay. The
                // default is 5.
                ArgChecker.ThrowIfNotInRange( "PingDelay", value, 0, 60 );
                _pingDelay = value;
            }
        }

        /// <summary> Gets or sets the family of product IDs to exclude. </summary>
        /// <value> The list of product family IDs to exclude from scan. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null or contain null elements.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The value cannot contain non-positive numbers.</exception>
        public IReadOnlyList<int> ProductExcludesByFamilyId {
            get { return _productExcludesByFamilyId; }
            set {
                ArgChecker.ThrowIfNull( "ProductExcludesByFamilyId", value );
                // Every ID must be positive, so zero or any negative value is rejected.
                ArgChecker.ThrowIfElementNotPositive( "ProductExcludesByFamilyId", value );
                _productExcludesByFamilyId = value.ToArray();
            }
        }

        /// <summary> Gets or sets the product IDs to exclude. </summary>
        /// <value> The list of product IDs to exclude from scan. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The value cannot contain non-positive numbers.</exception>
        public IReadOnlyList<int> ProductExcludesByproductId {
            get { return _productExcludesByproductId; }
            set {
                ArgChecker.ThrowIfNull( "ProductExcludesByproductId", value );
                ArgChecker.ThrowIfElementNotPositive( "ProductExcludesByproductId", value );
                _productExcludesByproductId = value.ToArray();
            }
        }

        /// <summary> Gets or sets the vendor product IDs to exclude. </summary>
        /// <value> The list of vendor product IDs to exclude from scan. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The value cannot contain non-positive numbers.</exception>
        public IReadOnlyList<int> ProductExcludesByVendorId {
            get { return _productExcludesByVendorId; }
            set {
                ArgChecker.ThrowIfNull( "ProductExcludesByVendorId", value );
                ArgChecker.ThrowIfElementNotPositive( "ProductExcludesByVendorId", value );
                _productExcludesByVendorId = value.ToArray();
            }
        }

        /// <summary> Gets or sets the product version IDs to exclude. </summary>
        /// <value> The list of product version IDs to exclude from scan. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The value cannot contain non-positive numbers.</exception>
        public IReadOnlyList<int> ProductExcludesByVersionId {
            get { return _productExcludesByVersionId; }
            set {
                ArgChecker.ThrowIfNull( "ProductExcludesByVersionId", value );
                ArgChecker.ThrowIfElementNotPositive( "ProductExcludesByVersionId", value );
                _productExcludesByVersionId = value.ToArray();
            }
        }

        /// <summary> Gets or sets the family IDs of products to include. </summary>
        /// <remarks> Excludes have priority over includes. </remarks>
        /// <value> The list of product family IDs to include in the scan. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The value cannot contain non-positive numbers.</exception>
        public IReadOnlyList<int> ProductIncludesByFamilyId {
            get { return _productIncludesByFamilyId; }
            set {
                ArgChecker.ThrowIfNull( "ProductIncludesByFamilyId", value );
                ArgChecker.ThrowIfElementNotPositive( "ProductIncludesByFamilyId", value );
                _productIncludesByFamilyId = value.ToArray();
            }
        }

        /// <summary> Gets or sets the product IDs to include. </summary>
        /// <remarks> Excludes have priority over includes. </remarks>
        /// <value> The list of product IDs to include in the scan. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The value cannot contain non-positive numbers.</exception>
        public IReadOnlyList<int> ProductIncludesByproductId {
            get { return _productIncludesByproductId; }
            set {
                ArgChecker.ThrowIfNull( "ProductIncludesByproductId", value );
                ArgChecker.ThrowIfElementNotPositive( "ProductIncludesByproductId", value );
                _productIncludesByproductId = value.ToArray();
            }
        }

        /// <summary> Gets or sets the vendor product IDs to include. </summary>
        /// <remarks> Excludes have priority over includes. </remarks>
        /// <value> The list of vendor product IDs to include in the scan. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The value cannot contain non-positive numbers.</exception>
        public IReadOnlyList<int> ProductIncludesByVendorId {
            get { return _productIncludesByVendorId; }
            set {
                ArgChecker.ThrowIfNull( "ProductIncludesByVendorId", value );
                ArgChecker.ThrowIfElementNotPositive( "ProductIncludesByVendorId", value );
                _productIncludesByVendorId = value.ToArray();
            }
        }

        /// <summary> Gets or sets the product version IDs to include. </summary>
        /// <remarks> Excludes have priority over includes. </remarks>
        /// <value> The list of product version IDs to include in the scan. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The value cannot contain non-positive numbers.</exception>
        public IReadOnlyList<int> ProductIncludesByVersionId {
            get { return _productIncludesByVersionId; }
            set {
                ArgChecker.ThrowIfNull( "ProductIncludesByVersionId", value );
                ArgChecker.ThrowIfElementNotPositive( "ProductIncludesByVersionId", value );
                _productIncludesByVersionId = value.ToArray();
            }
        }

        /// <summary> Determines whether to report superseded patches. </summary>
        /// <value> <c>true</c> to report superseded patches; <c>false</c> otherwise.</value>
        public bool ReportReplacedPatches {
            get { return _reportReplacedPatches; }
            set { _reportReplacedPatches = value; }
        }

        /// <summary> Gets or sets the list of domains to scan. </summary>
        /// <value> The list of domains to scan. </value>
        /// <exception cref="ArgumentNullException"> The value is cannot be null. </exception>
        public IReadOnlyList<WindowsDomainInfo> ScanDomains {
            get { return _scanDomains; }
            set {
                ArgChecker.ThrowIfNull( "ScanDomains", value );
                _scanDomains = value.ToArray();
            }
        }

        /// <summary>
        /// Gets or sets the local subnet settings for the scan. The value cannot be null, and it is
        /// stored as given without a copy.
        /// </summary>
        public LocalSubnetInfo ScanEntireLocalSubnet {
            get { return _scanEntireLocalSubnet; }
            set {
                ArgChecker.ThrowIfNull( "ScanEntireLocalSubnet", value );
                _scanEntireLocalSubnet = value;
            }
        }


        /// <summary> Gets or sets the list of QNumbers to scan for.</summary>
        /// <value> The list of QNumbers to scan for.</value>
        /// <exception cref="ArgumentNullException">The value is null.</exception>
        public IReadOnlyList<QNumber> ScanForQNumbers {
            get { return _scanForQNumbers; }
            set {
                ArgChecker.ThrowIfNull( "ScanForQNumbers", value );
                _scanForQNumbers = value.ToArray();
            }
        }

        /// <summary> Gets or sets the list of QNumbers to exclude from scan.</summary>
        /// <value> The list of QNumbers to exclude from scan.</value>
        /// <exception cref="ArgumentNullException">The value is null.</exception>
        public IReadOnlyList<QNumber> ScanIgnoreQNumbers {
            get { return _scanIgnoreQNumbers; }
            set {
                ArgChecker.ThrowIfNull( "ScanIgnoreQNumbers", value );
                _scanIgnoreQNumbers = value.ToArray();
            }
        }

        /// <summary> Gets or sets the information to include in scan results. </summary>
        /// <value> The <see cref="ScanItemsFilter"/> specifying the details included in the scan results. </value>
        public ScanItemsFilter ScanItemsFilter {
            get { return _scanItemsFilter; }
            set { _scanItemsFilter = value; }
        }

        /// <summary> Gets or sets the security identifier for the security principal that will exercise the scan. </summary>
        /// <value> The security identifier for the security principal that will exercise the scan. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        public string SecurityIdentifier {
            get { return _securityIdentifier; }
            set {
                ArgChecker.ThrowIfNull( "SecurityIdentifier", value );
                // Only null is rejected, and an empty string is accepted.
                _securityIdentifier = value;
            }
        }

        /// <summary> Gets or sets the list of <see cref="HostedOfflineImage"/> objects to scan. </summary>
        /// <value> The array of <see cref="HostedOfflineImage"/> objects to scan. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        public IReadOnlyList<HostedOfflineImage> TargetMachineHostedOfflineImages {
            get { return _targetMachineHostedOfflineImages; }
            set {
                ArgChecker.ThrowIfNull( "TargetMachineHostedOfflineImages", value );
                _targetMachineHostedOfflineImages = value.ToArray();
            }
        }

        /// <summary> Gets or sets the list of <see cref="HostNameInfo"/> objects of machines to scan. </summary>
        /// <value> The array of <see cref="HostNameInfo"/> objects to scan. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        public IReadOnlyList<HostNameInfo> TargetMachinesByHostName {
            get { return _targetMachinesByHostName; }
            set {
                ArgChecker.ThrowIfNull( "TargetMachinesByHostName", value );
                _targetMachinesByHostName = value.ToArray();
            }
        }

        /// <summary> Gets or sets the list of <see cref="IPAddressInfo"/> objects of machines to scan. </summary>
        /// <value> The array of <see cref="IPAddressInfo"/> objects to scan. </value>
        /// <exception cref="ArgumentNullException">The value is cannot be null.</exception>
        public IReadOnlyList<IPAddressInfo> TargetMachinesByIPAddress {
            get { return _targetMachinesByIPAddress; }
            set {
                ArgChecker.ThrowIfNull( "TargetMachinesByIPAddress", value );
                _targetMachinesByIPAddress = value.ToArray();
            }
        }

        /// <summary> Gets or sets the list of <see cref="OfflineWorkstationImage"/> objects to scan. </summary>
        /// <value> The list of the <see cref="OfflineWorkstationImage"/> objects to scan. </value>
        /// <exception cref="ArgumentNullException"> The value is cannot be null. </exception>
        public IReadOnlyList<OfflineWorkstationImage> TargetMachinesByWorkstationOfflineImages {
            get { return _targetMachinesByWorkstationOfflineImages; }
            set {
                ArgChecker.ThrowIfNull( "TargetMachinesByWorkstationOfflineImages", value );
                _targetMachinesByWorkstationOfflineImages = value.ToArray();
            }
        }

        /// <summary> Gets or sets the types of target machines to scan. </summary>
        /// <value> The <see cref="TargetMachineTypeScanFilter"/> specifying the type of target machines to scan. </value>
        public TargetMachineTypeScanFilter TypeOfTargetMachinesToScan {
            get { return _typeOfTargetMachinesToScan; }
            set { _typeOfTargetMachinesToScan = value; }
        }

        /// <summary> Gets or sets the value indicating, that the browser list will be used instead of CEM to enumerate domains. </summary>
        /// <remarks> This method does not support exclusions. </remarks>
        /// <value> <c>true</c> to use the browser list rather then CEM; <c>false</c> otherwise.</value>
        public bool UseBrowseOnly {
            get { return _useBrowseOnly; }
            set { _useBrowseOnly = value; }
        }

    }

    /// <summary>
    /// A domain to scan, with an optional credential for it. Neither property is validated.
    /// </summary>
    public sealed class WindowsDomainInfo {
        private Credential _credential;
        private string _domainName;

        public Credential Credential {
            get { return _credential; }
            set { _credential = value; }
        }

        public string DomainName {
            get { return _domainName; }
            set { _domainName = value; }
        }
    }

}
