/*
 * Evaluates installation prerequisites against the current machine. ShouldBeInstalled reports
 * whether an application prerequisite must be installed first, which currently means a .NET
 * version below the required minimum on an OS in range. CanFulfillPrerequisites needs every listed
 * prerequisite to hold, checking by type: OS type, OS version range, installed browser, the active
 * user's default browser, and the status of all service models of a type. Types with no rule here,
 * and OS version or browser entries whose value is not of the expected kind, count as fulfilled.
 * Version ranges are inclusive, and a missing bound is open.
 */
namespace Dalrotia.OE.ServiceHost
{
    using IDefaultBrowserInfo = Dalrotia.OE.WinCore.Utility.IDefaultBrowserInfo;
    using Browser = Dalrotia.Acp.Resources.ConnectServices.Browser;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Interface.Utility;
    using Dalrotia.Acp.Resources.ConnectServices;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Utility;

    [Export(typeof(IPrerequisiteChecker))]
    public class PrerequisiteChecker : IPrerequisiteChecker
    {
        private readonly ISessionManager sessionManager;
        private readonly IDefaultBrowserInfo defaultBrowserInfo;

        [ImportingConstructor]
        public PrerequisiteChecker(ISessionManager sessionManager, IDefaultBrowserInfo defaultBrowserInfo)
        {
            this.sessionManager = sessionManager;
            this.defaultBrowserInfo = defaultBrowserInfo;
        }

        public bool ShouldBeInstalled(PrerequisiteData prerequisiteData)
        {
            var value = prerequisiteData?.Value as ApplicationPrerequisiteValueData;
            // Anything that is not application prerequisite data, has no Install entry, or targets
            // another OS range is never installed.
            if (value?.Install == null || !this.IsPrerequisiteForInstalledOs(value.MinOsVersion, value.MaxOsVersion))
            {
                return false;
            }

            // Only DotNet prerequisites can return true. Any other type within the OS range still
            // returns false.
            bool isDotNetMissing = prerequisiteData.Type == PrerequisiteType.DotNet &&
                                   !this.IsMinimumDotNetVersionInstalled(value);

            return isDotNetMissing;
        }

        public bool CanFulfillPrerequisites(IEnumerable<PrerequisiteData> prerequisites, IServiceModelListStorage serviceModelListStorage)
        {
            // All is true for an empty sequence, so no prerequisites means they can be fulfilled.
            return prerequisites.All(prerequisite => this.CanFulfillPrerequisite(prerequisite, serviceModelListStorage));
        }

        private bool CanFulfillPrerequisite(PrerequisiteData prerequisite, IServiceModelListStorage serviceModelListStorage)
        {
            if (prerequisite.Type == PrerequisiteType.OsType)
            {
                if (prerequisite.Value == null)
                {
                    return false;
                }

                OsType osType = default(OsType);
                // Parsing ignores case, so "windows" and "Windows" select the same OsType. An
                // unparsable name fails the prerequisite.
                if (!EnumUtils<OsType>.TryParse(prerequisite.Value.ToString(), true, out osType) ||
                    WindowsInfo.OsType != osType)
                {
                    return false;
                }
            }
            else if (prerequisite.Type == PrerequisiteType.OsVersion)
            {
                var osVersionPrerequisiteValueData = prerequisite.Value as OsVersionPrerequisiteValueData;
                if (osVersionPrerequisiteValueData != null)
                {
                    return this.IsPrerequisiteForInstalledOs(osVersionPrerequisiteValueData.MinVersion, osVersionPrerequisiteValueData.MaxVersion);
                }
            }
            else if (prerequisite.Type == PrerequisiteType.BrowserInstalled)
            {
                var browserPrerequisiteValueData = prerequisite.Value as BrowserPrerequisiteValueData;
                if (browserPrerequisiteValueData != null)
                {
                    // Passes when any one of the listed browsers is installed. An empty list
                    // fails.
                    return browserPrerequisiteValueData.Browsers.Any(browser => BrowserInfo.Instance.IsBrowserInstalled(browser));
                }
            }
            else if (prerequisite.Type == PrerequisiteType.BrowserDefault)
            {
                var browserPrerequisiteValueData = prerequisite.Value as BrowserPrerequisiteValueData;
                if (browserPrerequisiteValueData != null)
                {
                    // The default browser is looked up per user, so an invalid active session or
                    // one without a user SID fails the check.
                    var activeSession = this.sessionManager.GetActiveSession();
                    if (!activeSession.IsValid || string.IsNullOrEmpty(activeSession.UserSid))
                    {
                        return false;
                    }

                    Browser? defaultBrowser = this.defaultBrowserInfo.GetBrowserData(activeSession.UserSid)?.Browser;
                    if (defaultBrowser == null)
                    {
                        return false;
                    }

                    // Each listed browser is converted to the ACP browser type before comparing it
                    // with the user's default.
                    return browserPrerequisiteValueData.Browsers.Any(browser => defaultBrowser == browser.ToAcpBrowser());
                }
            }
            else if (prerequisite.Type == PrerequisiteType.AllServiceModelsOfType)
            {
                var serviceType = prerequisite.Value.ToString();
                var allUsersServiceModelsOfServiceType =
                    serviceModelListStorage.GetAllUsersServiceModelsOfServiceType(serviceType);
                // Only Installed or Missing statuses pass, so any model of that type in another
                // status blocks the whole set. A type with no models passes.
                return allUsersServiceModelsOfServiceType.All(m => m.CurrentStatus == ServiceModel.Status.Installed || m.CurrentStatus == ServiceModel.Status.Missing);
            }
            // Reached by unhandled types and by typed checks whose value is of the wrong kind.
            return true;
        }

        /// <summary>
        /// An unparsable installed or minimum version returns false, which ShouldBeInstalled treats
        /// as .NET missing. Example: installed 4.7.2 with minimum 4.8 gives false, so .NET should
        /// be installed.
        /// </summary>
        private bool IsMinimumDotNetVersionInstalled(ApplicationPrerequisiteValueData prerequisiteData)
        {
            var dotNetVersionInstalled = DotNetInfo.Instance.GetHighestVersionInstalled();
            if (!VersionHelper.TryParse(dotNetVersionInstalled, out var installedDotNetVersion))
            {
                return false;
            }

            if (!VersionHelper.TryParse(prerequisiteData.MinVersion, out var minimumDotNetVersion))
            {
                return false;
            }

            var isMinimumDotNetVersionInstalled = installedDotNetVersion >= minimumDotNetVersion;
            return isMinimumDotNetVersionInstalled;
        }

        /// <summary>
        /// A missing or unparsable min falls back to 0.0 and max to 9999.0. Example: min "6.1" with
        /// an empty max accepts any OS version from 6.1 up, and both bounds are inclusive.
        /// </summary>
        private bool IsPrerequisiteForInstalledOs(string minVersion, string maxVersion)
        {
            if (!VersionHelper.TryParse(minVersion, out var minVersionOsSupported))
            {
                minVersionOsSupported = new System.Version(0, 0);
            }

            if (!VersionHelper.TryParse(maxVersion, out var maxVersionOsSupported))
            {
                maxVersionOsSupported = new System.Version(9999, 0);
            }

            var operatingSystemVersion = System.Environment.OSVersion.Version;
            if (operatingSystemVersion >= minVersionOsSupported && operatingSystemVersion <= maxVersionOsSupported)
            {
                return true;
            }

            return false;
        }
    }
}
