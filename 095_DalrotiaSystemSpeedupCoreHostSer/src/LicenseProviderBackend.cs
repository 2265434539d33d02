/*
 * Reads license and user details from the ACP service and copies them into a
 * LicenseStoreBackendData passed by reference. Both public methods first poll the service until it
 * reports initialized, then query it. GetLicenseData calls GetUserData before it looks for
 * licenses, so user fields can be filled even when no license is found. Results are integer codes
 * rather than exceptions: zero for success and negative values for the failure cases. Any
 * exception is logged and mapped to the unknown-error code.
 */
#region using directives

using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System;
using System.Linq;
using System.Threading;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class LicenseProviderBackend : ILicenseProviderBackend
    {
        public const int GetLicenseSuccess = 0;
        /// <summary>
        /// The codes are negative offsets from GetLicenseSuccess: NotFound is -2, UnknownError -1,
        /// NoAcp -3 and Empty -4. Callers should compare against these constants, not against the
        /// raw numbers.
        /// </summary>
        public const int GetLicenseNotFound = GetLicenseSuccess-2;
        public const int GetLicenseUnknownError = GetLicenseSuccess-1;
        public const int GetLicenseNoAcp = GetLicenseSuccess-3;
        public const int GetLicenseEmpty = GetLicenseSuccess-4;
        /// <summary>
        /// Unity fills this through property injection, so it is null until the container builds
        /// the object. No method here checks it for null.
        /// </summary>
        [Dependency]
        public IAcpService AcpService { get; set; }

        /// <summary>
        /// Checks once immediately, then up to 40 more times at 500 ms intervals. A caller can
        /// therefore block for about 20 seconds before this returns false.
        /// </summary>
        private bool WaitForAcpReady()
        {
            if (AcpService.Initialized())
            {
                return true;
            }

            for (int i = 1; i <= 40; i++)
            {
                Thread.Sleep(500);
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
                    Log.Error(LogModule.Optimizer, "No ACP available to get license data");
                    return GetLicenseNoAcp;
                }

                // The return code is ignored, so a missing user leaves the user fields unchanged
                // and the license lookup still runs.
                GetUserData(ref licenseData);
                var licenses = AcpService.GetLicenses("speedup");
                // A null list is treated as the service being unavailable, which is reported
                // differently from an empty list.
                if (licenses == null)
                {
                    return GetLicenseNoAcp;
                }

                if (!licenses.Any())
                {
                    // JAS license will also provide the Speedup product for compatiblity reasons
                    licenses = AcpService.GetLicenses("optimizer");
                    if (licenses == null)
                    {
                        return GetLicenseNoAcp;
                    }

                    if (!licenses.Any())
                    {
                        Log.Verbose(LogModule.Optimizer, "No license data available");
                        AcpService.GetLicenses(string.Empty);
                        return GetLicenseEmpty;
                    }

                    Log.Verbose(LogModule.Optimizer, "Fallback to found Speedup license");
                }

                foreach (var license in licenses)
                {
                    // An expired flag forces MinValue so the date test below fails. The first
                    // license in enumeration order whose expiration is still in the future is
                    // picked.
                    DateTime expDate = license.Expired == true ? DateTime.MinValue : license.ExpirationDate;
                    if (expDate > DateTime.Now)
                    {
                        licenseData.Id = license.Id;
                        // A zero subscription number stores the literal text "null" instead of the
                        // subscription type.
                        licenseData.Subscription = license.Subscription != 0 ? license.SubscriptionType : "null" ;
                        licenseData.ExpirationDate = expDate;
                        // Takes the second dash-separated segment, so "A-B-C" gives "B". An Id
                        // without a dash throws IndexOutOfRangeException, which the catch below
                        // reports as an unknown error.
                        licenseData.Serial= license.Id.Split('-')[1];
                        licenseData.IsBeta = license.IsBetaOtc;
                        licenseData.LastCheckDate = DateTime.Now;
                        Log.Verbose(LogModule.Optimizer, $"Picking valid license: {licenseData.Id}; {licenseData.Subscription}; {licenseData.ExpirationDate}");
                        return GetLicenseSuccess;
                    }
                }
                // Reached when licenses exist but every one is flagged expired or has a past
                // expiration date.
                return GetLicenseNotFound;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Optimizer, $"Error getting license data: {ex.Message}");
                return GetLicenseUnknownError;
            }
        }

        public int GetUserData(ref LicenseStoreBackendData licenseData)
        {
            try
            {
                if (!WaitForAcpReady())
                {
                    Log.Error(LogModule.Optimizer, "No ACP available to get user data");
                    return GetLicenseNoAcp;
                }

                var user = AcpService.GetAuthenticatedUser();
                // A user without an email counts as not found. A blank first name is replaced by a
                // fixed placeholder, and a non-blank one is trimmed.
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
                    return GetLicenseSuccess;
                }

                return GetLicenseNotFound;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Optimizer, $"Error getting user data: {ex.Message}");
                return GetLicenseUnknownError;
            }
        }
    }

}
