/*
 * Queries two possible Windows services for an endpoint protection component, a primary name and a
 * secondary name, through a service utility and the registry. Existence requires a service whose
 * registry ImagePath points into an SDK folder under the company name. Running state and the
 * four-value ServiceStatus come from the services' controller status. The install path is cut out
 * of the primary service's ImagePath, or out of the secondary one's when the primary has none.
 */
#region Usings

using System;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Dalrotia.Functional;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using DryIocAttributes;
using ILogger = Dalrotia.Spotlight.Bootstrapper.Logging.ILogger;
using LoggerFactory = Dalrotia.Spotlight.Bootstrapper.Logging.LoggerFactory;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Enums

    /// <summary>
    /// Unknown is reserved for a status query that threw, and NotInstalled means neither service
    /// could be queried.
    /// </summary>
    public enum ServiceStatus
    {
        NotInstalled = 0,
        NotRunning = 1,
        Running = 2,
        Unknown = 3
    }

    #endregion

    #region Interface

    public interface IEndpointProtectionService
    {
        #region Properties

        bool Exists { get; }

        #endregion

        #region Methods

        bool IsRunning();

        Maybe<string> GetInstallPath();

        ServiceStatus GetStatus();

        #endregion
    }

    #endregion

    #region Class

    [ExportEx(typeof(IEndpointProtectionService))]
    public class EndpointProtectionService : IEndpointProtectionService
    {
        #region Members

        private const string EppServiceName = "EndpointProtectionService";
        private const string EppSecondaryServiceName = "EndpointProtectionService2";
        private const string HKLMSystemRegKey = "HKEY_LOCAL_MACHINE\\SYSTEM";
        /// <summary>
        /// Ends with a backslash, so appending a service name yields that service's key under
        /// HKLM\SYSTEM\CurrentControlSet\Services.
        /// </summary>
        private const string ServicesRegKey = HKLMSystemRegKey + "\\CurrentControlSet" + "\\Services\\";

        private readonly IWindowsServiceUtils _windowsServiceUtils;
        private readonly IRegistry _registry;

        private readonly ILogger _logger = LoggerFactory.GetLogger<EndpointProtectionService>();

        #endregion

        #region Constructors

        public EndpointProtectionService(IWindowsServiceUtils windowsServiceUtils, IRegistry registry)
        {
            _windowsServiceUtils = windowsServiceUtils;
            _registry = registry;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Either service qualifies on its own. Registration alone is not enough, because the
        /// ImagePath must also match the SDK folder pattern.
        /// </summary>
        public bool Exists =>
            (_windowsServiceUtils.Exists(EppServiceName) && IsValidImagePath(EppServiceName)) ||
            (_windowsServiceUtils.Exists(EppSecondaryServiceName) && IsValidImagePath(EppSecondaryServiceName));

        #endregion

        #region Methods

        /// <summary>
        /// Debug logging happens only for lookups that succeed, but the return reads both out
        /// values either way and gives true when at least one service reports Running.
        /// </summary>
        public bool IsRunning()
        {
            if (_windowsServiceUtils.TryGetStatus(EppServiceName, out var primaryServiceStatus))
            {
                _logger.Debug($"PrimaryEppService Status: {primaryServiceStatus}");
            }

            if (_windowsServiceUtils.TryGetStatus(EppSecondaryServiceName, out var secondaryServiceStatus))
            {
                _logger.Debug($"SecondaryEppService Status: {secondaryServiceStatus}");
            }

            return primaryServiceStatus == ServiceControllerStatus.Running ||
                   secondaryServiceStatus == ServiceControllerStatus.Running;
        }

        /// <summary>
        /// StartPending, Paused and every other non-Running state map to NotRunning. Any exception
        /// from the lookups is logged and mapped to Unknown instead of being propagated.
        /// </summary>
        public ServiceStatus GetStatus()
        {
            try
            {
                var primaryServiceExists =
                    _windowsServiceUtils.TryGetStatus(EppServiceName, out var primaryServiceStatus);
                bool secondaryServiceExists =
                    _windowsServiceUtils.TryGetStatus(EppSecondaryServiceName, out var secondaryServiceStatus);

                if (!primaryServiceExists && !secondaryServiceExists)
                {
                    return ServiceStatus.NotInstalled;
                }

                if (primaryServiceStatus == ServiceControllerStatus.Running ||
                    secondaryServiceStatus == ServiceControllerStatus.Running)
                {
                    return ServiceStatus.Running;
                }

                return ServiceStatus.NotRunning;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error when getting EPP Service status");
                return ServiceStatus.Unknown;
            }
        }

        /// <summary>
        /// extracts the EPP installation path from the service's image path (removes name of service binary)
        /// </summary>
        /// <returns>a Maybe containing the installation path, or an empty Maybe if the path couldn't be determined</returns>
        public Maybe<string> GetInstallPath()
        {
            // An optional leading quote, then a capture of non-quote characters that must be
            // followed by \endpointprotection.exe, matched ignoring case. A quoted
            // "C:\Apps\EPP\endpointprotection.exe" /run yields C:\Apps\EPP.
            const string eppPathMatchPattern = "^\"?([^\"]+)(?=\\\\endpointprotection\\.exe)";

            var imagePath = GetImagePath(EppServiceName);

            if (string.IsNullOrEmpty(imagePath))
            {
                // The secondary service is consulted only when the primary has no ImagePath, not
                // when the primary's path fails the regex.
                imagePath = GetImagePath(EppSecondaryServiceName);
            }

            if (string.IsNullOrEmpty(imagePath))
            {
                return Maybe<string>.None;
            }

            var regexMatch = Regex.Match(imagePath, eppPathMatchPattern, RegexOptions.IgnoreCase);

            if (!regexMatch.Success)
            {
                _logger.Error($"Failed to extract EPP installation path from {imagePath}");
                return Maybe<string>.None;
            }

            // The string converts implicitly into a filled Maybe.
            return regexMatch.Groups[1].Value;
        }

        private string GetImagePath(string serviceName)
        {
            return _registry.Read(
                ServicesRegKey + serviceName,
                "ImagePath",
                string.Empty,
                RegistryView.Default);
        }

        private bool IsValidImagePath(string serviceName)
        {
            // Any path containing \<company name>\Endpoint Protection SDK\ matches, ignoring case.
            var pattern = ".*\\\\" + ProductDefinitions.CompanyName + "\\\\Endpoint Protection SDK\\\\.*$";

            var imagePath = GetImagePath(serviceName);

            if (string.IsNullOrEmpty(imagePath))
            {
                return false;
            }

            return Regex.IsMatch(imagePath, pattern, RegexOptions.IgnoreCase);
        }

        #endregion
    }

    #endregion
}
