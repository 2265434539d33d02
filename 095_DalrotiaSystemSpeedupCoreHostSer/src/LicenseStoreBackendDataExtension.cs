/*
 * Classifies stored license data as none, valid or expired, and uses that to reset the data, to
 * report the licensed product, and to tell whether a license is recorded, whether current or
 * expired. GetLicenseState runs its checks in a fixed order and returns at the first one that
 * fails. Product accepts only the valid state, while Available also accepts expired.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.Optimizer.Common.Tools;
using System;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public static class LicenseStoreBackendDataExtension
    {
        private enum LicenseState
        {
            None,
            Valid,
            Expired
        }

        /// <summary>
        /// The date window is tested before the Id, so an expiry outside the window with a nonblank
        /// Id yields Expired even when the serial is blank, the Id lacks a dash or the last check
        /// is stale. Example: an expiry of yesterday with Id "A-1" gives Expired, and so does an
        /// expiry 25 years ahead, because dates 20 or more years out count the same as past ones.
        /// </summary>
        private static LicenseState GetLicenseState(LicenseStoreBackendData data)
        {
            if (DateTime.Now > data.ExpirationDate || data.ExpirationDate >= DateTime.Now.AddYears(20))
            {
                Log.Verbose(LogModule.AboutService, "License state 1");
                return string.IsNullOrWhiteSpace(data.Id) ? LicenseState.None : LicenseState.Expired;
            }

            // The last check must fall between three months ago and now; a future date or an older
            // one gives None.
            if (data.LastCheckDate > DateTime.Now || data.LastCheckDate < DateTime.Now.AddMonths(-3))
            {
                Log.Verbose(LogModule.AboutService, "License state 2");
                return LicenseState.None;
            }

            if (string.IsNullOrWhiteSpace(data.Id))
            {
                Log.Verbose(LogModule.AboutService, "License state 3");
                return LicenseState.None;
            }

            if (!data.Id.Contains("-"))
            {
                Log.Verbose(LogModule.AboutService, "License state 4");
                return LicenseState.None;
            }

            if (string.IsNullOrWhiteSpace(data.Serial))
            {
                Log.Verbose(LogModule.AboutService, "License state 5");
                return LicenseState.None;
            }

            Log.Verbose(LogModule.AboutService, "License state 6");
            return LicenseState.Valid;
        }

        /// <summary>
        /// After Clear, the minimum expiration date is already past and Id is empty, so
        /// GetLicenseState returns None at its first check.
        /// </summary>
        public static void Clear(this LicenseStoreBackendData data)
        {
            data.Id = string.Empty;
            data.Subscription = string.Empty;
            data.LastCheckDate = DateTime.MinValue;
            data.ExpirationDate = DateTime.MinValue;
            data.Serial = string.Empty;
            data.IsBeta = false;
            data.UserName = string.Empty;
            data.Email = string.Empty;
        }

        public static LicenseStoreBackendProduct Product(this LicenseStoreBackendData data)
        {
            return GetLicenseState(data) == LicenseState.Valid ? LicenseStoreBackendProduct.SystemSpeedup : LicenseStoreBackendProduct.None;
        }

        public static bool Available(this LicenseStoreBackendData data)
        {
            var licenseStatus = GetLicenseState(data);
            return licenseStatus == LicenseState.Valid || licenseStatus == LicenseState.Expired;
        }
    }
}
