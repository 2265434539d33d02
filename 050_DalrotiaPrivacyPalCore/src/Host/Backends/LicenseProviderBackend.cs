/*
 * Reads the signed-in user and the first unexpired licence from the injected IAcpService and
 * copies them into a LicenseStoreBackendData passed by reference. Each public method first polls
 * AcpService.Initialized(), then maps its outcome to one of the GetLicense constants. Any
 * exception is logged and returned as GetLicenseUnknownError. GetLicenseData fills the user fields
 * through GetUserData before it fills the licence fields.
 */
using System;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.Host.Acp;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Host.Backends
{
    public class LicenseProviderBackend : ILicenseProviderBackend
    {
        [Dependency]
        public IAcpService AcpService { get; set; }

        public const int GetLicenseSuccess = 0;
        public const int GetLicenseNotFound = -2;
        public const int GetLicenseUnknownError = -1;
        public const int GetLicenseNoAcp = -3;
        public const int GetLicenseEmpty = -4;

        /// <summary>
        /// Checks once immediately, then up to 40 more times at 500 ms intervals, so a service that
        /// never initialises blocks the caller for about 20 seconds before false is returned.
        /// </summary>
        private bool WaitForAcpReady()
        {
            if (AcpService.Initialized())
            {
                return true;
            }

            for (var i = 1; i <= 40; i++)
            {
                System.Threading.Thread.Sleep(500);

                if (AcpService.Initialized())
                {
                    return true;
                }
            }
            
            return false;
        }

        public int GetLicenseData(ref LicenseStoreBackendData licenseData)
        {
            try
            {
                if (!WaitForAcpReady())
                {
                    Log.Error(LogModule.License, "No ACP available to get license data");
                    return GetLicenseNoAcp;
                }

                // The result of GetUserData is not checked, so the licence lookup goes on even
                // when no user fields were filled.
                GetUserData(ref licenseData);

                var licenses = AcpService.GetLicenses("PrivacyPal");

                if (licenses == null)
                {
                    return GetLicenseNoAcp;
                }

                if (!licenses.Any())
                {
                    Log.Verbose(LogModule.License, "No license data available");
                    // send an empty license, indicating our presence
                    AcpService.GetLicenses(String.Empty);
                    return GetLicenseEmpty;
                }

                foreach (var license in licenses)
                {
                    // An Expired flag forces MinValue, which fails the check below, so only
                    // licences that are both unflagged and dated after now qualify. The list order
                    // decides which of those wins.
                    var date = license.Expired ? DateTime.MinValue : license.ExpirationDate;
                    // pick the first license that is not expired
                    if (date > DateTime.Now)
                    {
                        licenseData.Id = license.Id;
                        // A zero Subscription stores the literal text "null", the same marker that
                        // LicenseStoreBackend.Load normalises old values to.
                        licenseData.Subscription = (license.Subscription != 0) ? license.SubscriptionType : "null";
                        licenseData.ExpirationDate = date;
                        // this is how the serial number is read in the legacy API
                        licenseData.Serial = license.Id.Split('-')[1];
                        licenseData.IsBeta = license.IsBetaOtc;
                        licenseData.LastCheckDate = DateTime.Now;
                        Log.Verbose(LogModule.License, string.Format("Picking valid license: {0}; {1}; {2}", licenseData.Id, licenseData.Subscription, licenseData.ExpirationDate));
                        return GetLicenseSuccess;
                    }
                }

                // Reached when every licence is expired. licenseData may already hold the user
                // fields set above.
                return GetLicenseNotFound;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.License, "Error getting license data: " + e.Message);
                return GetLicenseUnknownError;
            }
        }

        public int GetUserData(ref LicenseStoreBackendData licenseData)
        {
            try
            {
                if (!WaitForAcpReady())
                {
                    Log.Error(LogModule.License, "No ACP available to get user data");
                    return GetLicenseNoAcp;
                }

                var user = AcpService.GetAuthenticatedUser();
                // A user without an Email counts as not found even when a name is present. A blank
                // FirstName is stored as "ANONYMOUS_USER", and any other name is stored trimmed.
                if (user != null && user.Email != null)
                {
                    licenseData.Email = user.Email;
                    if (String.IsNullOrWhiteSpace(user.FirstName))
                    {
                        licenseData.UserName = "ANONYMOUS_USER";
                    }
                    else
                    {
                        licenseData.UserName = user.FirstName.Trim();
                    }

                    return GetLicenseSuccess;
                }

                return GetLicenseNotFound;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.License, "Error getting user data: " + e.Message);
                return GetLicenseUnknownError;
            }
        }
    }
}
