/*
 * Fills a LicenseStoreBackendData from the ACP service with the signed-in user's email and name
 * and the first license that is not expired. Both public methods first wait for the service to
 * report that it is initialized. They then turn each outcome into one of the GetLicense* codes,
 * logging and returning -1 on any exception. GetLicenseData calls GetUserData first and ignores
 * its result, so user fields may be filled even when no license is picked.
 */
using System;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class LicenseProviderBackend : ILicenseProviderBackend
    {
        /// <summary>
        /// Result codes shared by both methods: 0 for success, and a distinct negative value for
        /// each kind of failure.
        /// </summary>
        public const int GetLicenseSuccess = 0;
        public const int GetLicenseNotFound = -2;
        public const int GetLicenseUnknownError = -1;
        public const int GetLicenseNoAcp = -3;
        public const int GetLicenseEmpty = -4;

        [Dependency]
        public IAcpService AcpService
        {
            get;
            set;
        }

        /// <summary>
        /// wait for acp service to become available
        /// </summary>
        /// <returns>true if available</returns>
        private bool WaitForAcpReady()
        {
            // Returns at once when the service is already initialized. Otherwise it polls 40 times
            // at 500 ms, so a caller can block for about 20 seconds before getting false.
            if (this.AcpService.Initialized())
            {
                return true;
            }

            // we wait for the acp agent until it's up and has refreshed
            // the licenses
            for (int i = 1; i <= 40; i++)
            {
                System.Threading.Thread.Sleep(500);
                if (this.AcpService.Initialized())
                {
                    return true;
                }
            }

            return false; // give up
        }

        public int GetLicenseData(ref LicenseStoreBackendData licenseData)
        {
            try
            {
                if (!WaitForAcpReady())
                {
                    Log.Error(LogModule.License, "No ACP available to get license data");
                    return LicenseProviderBackend.GetLicenseNoAcp;
                }

                // Get user data
                GetUserData(ref licenseData);

                // Get license data
                System.Collections.Generic.List<AcpLicense> licenses = this.AcpService.GetLicenses("optimizer");

                // A null list is treated like an unavailable service, not like an empty result.
                if (licenses == null)
                {
                    return LicenseProviderBackend.GetLicenseNoAcp;
                }

                if (!licenses.Any())
                {
                    Log.Verbose(LogModule.License, "No license data available");
                    // The result of this second call with an empty name is discarded.
                    this.AcpService.GetLicenses(string.Empty);
                    return LicenseProviderBackend.GetLicenseEmpty;
                }

                DateTime expirationDate;
                foreach (AcpLicense license in licenses)
                {
                    // An expired flag forces MinValue, so such a license can never pass the
                    // comparison with the local current time. The first license dated in the
                    // future wins, in list order.
                    expirationDate = license.Expired ? DateTime.MinValue : license.ExpirationDate;
                    if (expirationDate > DateTime.Now)
                    {
                        licenseData.Id = license.Id;
                        // A zero Subscription stores the literal text "null".
                        licenseData.Subscription = license.Subscription != 0 ? license.SubscriptionType : "null";
                        licenseData.ExpirationDate = expirationDate;
                        // The serial is the second dash-separated part of the Id, so "AB-1234-XY"
                        // gives "1234". An Id without a dash throws here, and the method returns
                        // -1.
                        licenseData.Serial = license.Id.Split('-')[1];
                        licenseData.IsBeta = license.IsBetaOtc;
                        licenseData.LastCheckDate = DateTime.Now;
                        Log.Verbose(LogModule.License, string.Format("Picking valid license: {0}; {1}; {2}", licenseData.Id, licenseData.Subscription, licenseData.ExpirationDate));
                        return LicenseProviderBackend.GetLicenseSuccess;
                    }
                }

                return LicenseProviderBackend.GetLicenseNotFound;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.License, "Error getting license data: " + ex.Message);
                return LicenseProviderBackend.GetLicenseUnknownError;
            }
        }

        public int GetUserData(ref LicenseStoreBackendData licenseData)
        {
            try
            {
                if (!WaitForAcpReady())
                {
                    Log.Error(LogModule.License, "No ACP available to get user data");
                    return LicenseProviderBackend.GetLicenseNoAcp;
                }

                // Get user data
                AcpUser user = this.AcpService.GetAuthenticatedUser();

                // A user without an email counts as not found (-2), even if a name is known. A
                // blank first name becomes "ANONYMOUS_USER"; any other name is trimmed.
                if (user != null && user.Email != null)
                {
                    licenseData.Email = user.Email;
                    if (string.IsNullOrWhiteSpace(user.FirstName))
                    {
                        licenseData.UserName = "ANONYMOUS_USER";
                    }
                    else
                    {
                        licenseData.UserName = user.FirstName.Trim();
                    }

                    return LicenseProviderBackend.GetLicenseSuccess;
                }

                return LicenseProviderBackend.GetLicenseNotFound;

            }
            catch (Exception ex)
            {
                Log.Error(LogModule.License, "Error getting user data: " + ex.Message);
                return LicenseProviderBackend.GetLicenseUnknownError;
            }
        }
    }
}
