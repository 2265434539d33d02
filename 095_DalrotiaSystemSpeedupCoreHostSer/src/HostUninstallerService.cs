/*
 * Lists installed applications on a background task that callers start and then poll, and deletes
 * an application's uninstall registry entry on request. QueryApplicationsList starts the load,
 * holding _gettingApplicationsListBusy until the load ends and setting _applicationsListReady once
 * items arrive. GetApplicationsList reads those two flags to report not started, running or
 * finished. RemoveRegistryEntryOfItem deletes a key only when its location names a single entry
 * directly under the Windows Uninstall key.
 */
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class HostUninstallerService : HostBaseService, IUninstallerServiceHost
    {
        private bool _gettingApplicationsListBusy;
        private bool _applicationsListReady;
        private List<ApplicationItem> _applicationItems;

        [Dependency]
        public IUninstallerBackend UninstallerBackend { get; set; }

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        public ApplicationsQueryResponse QueryApplicationsList(ApplicationQueryArgs args)
        {
            if (_gettingApplicationsListBusy)
            {
                return new ApplicationsQueryResponse
                {
                    Response = EResponse.Busy
                };
            }

            // Both flags are set before the task starts, so an immediate second call gets Busy and
            // GetApplicationsList stops returning the previous list.
            _gettingApplicationsListBusy = true;
            _applicationsListReady = false;
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                try
                {
                    // If this throws, _applicationsListReady stays false, so GetApplicationsList
                    // answers as if no load had started.
                    _applicationItems = UninstallerBackend.GetApplicationItems(args.RequestedApplicationType, args.UserSecurityId);
                    _applicationsListReady = true;
                }
                finally
                {
                    // Cleared even if GetApplicationItems throws, so later queries are not
                    // answered Busy.
                    _gettingApplicationsListBusy = false;
                }
            });
            return new ApplicationsQueryResponse
            {
                Response = EResponse.Success
            };
        }

        public ApplicationsListResponse GetApplicationsList()
        {
            if (_gettingApplicationsListBusy)
            {
                return new ApplicationsListResponse()
                {
                    Response = EResponse.None,
                    Applications = new List<ApplicationItem>(),
                    Ready = false
                };
            }

            if (_applicationsListReady)
            {
                //we have something wrong if _applicationsListReady is true but _applicationItems is null, but we want it to be safe
                if (_applicationItems == null)
                {
                    return new ApplicationsListResponse()
                    {
                        Response = EResponse.Failure,
                        Applications = new List<ApplicationItem>(),
                        Ready = true
                    };
                }

                return new ApplicationsListResponse()
                {
                    Response = EResponse.Completed,
                    Applications = _applicationItems,
                    Ready = true
                };
            }

            //if we haven't even started the loading, return value like this (so the calling code knows to call QueryApplications list)
            return new ApplicationsListResponse()
            {
                Response = EResponse.None,
                Applications = new List<ApplicationItem>(),
                Ready = false
            };
        }

        public DefaultResponse RemoveRegistryEntryOfItem(UninstallerRemoveRegistryItemArgs args)
        {
            // When the check is requested and the item's uninstaller still exists, the entry is
            // kept and NotInitialized is returned rather than Failure.
            if (args.CheckIfFileExists && UninstallerBackend.UninstallerOfItemExists(args.ApplicationToRemove))
            {
                return new DefaultResponse
                {
                    Response = EResponse.NotInitialized
                };
            }

            if (!IsUninstallEntryLocation(args.ApplicationToRemove.RegistryLocation))
            {
                return new DefaultResponse
                {
                    Response = EResponse.Failure
                };
            }

            bool success = RegistryBackend.DeleteKey("", args.ApplicationToRemove.RegistryLocation, false);

            return new DefaultResponse
            {
                Response = success ? EResponse.Success : EResponse.Failure
            };
        }

        /// <summary>
        /// Accepts only a path naming one subkey directly below
        /// ...\Microsoft\Windows\CurrentVersion\Uninstall\, matched case-insensitively after
        /// trailing backslashes are trimmed. ...\Uninstall\App\ leaves App, so the result is true.
        /// ...\Uninstall\ trims to ...\Uninstall, which no longer contains the key with its
        /// trailing backslash, so the result is false. ...\Uninstall\App\Sub is false because the
        /// remainder holds a backslash.
        /// </summary>
        private static bool IsUninstallEntryLocation(string registryLocation)
        {
            if (string.IsNullOrWhiteSpace(registryLocation))
            {
                return false;
            }

            const string uninstallKey = @"\Microsoft\Windows\CurrentVersion\Uninstall\";
            var location = registryLocation.TrimEnd('\\');
            var index = location.IndexOf(uninstallKey, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                return false;
            }

            var entryName = location.Substring(index + uninstallKey.Length);
            return entryName.Length > 0 && entryName.IndexOf('\\') < 0;
        }
    }
}
