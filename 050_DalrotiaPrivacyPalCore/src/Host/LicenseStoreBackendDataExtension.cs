 namespace Dalrotia.PrivacyPal.Core.Host
{
    using System;
    using System.Linq;
    using Dalrotia.PrivacyPal.Core.BackendInterfaces;
    using Dalrotia.Optimizer.Common.Tools;

    /// <summary>
    /// Extend the LicenseStoreBackendData by defining new methods to it there then.
    /// </summary>
    public static class LicenseStoreBackendDataExtension
    {
        /// <summary>
        /// Represents the state the license is in.
        /// </summary>
        private enum LicenseState
        {
            /// <summary>
            /// No license found, or it is malformed or empty
            /// </summary>
            None,

            /// <summary>
            /// Valid license
            /// </summary>
            Valid,

            /// <summary>
            /// Expired license
            /// </summary>
            Expired
        }

        /// <summary>
        /// Gets the state the license is in.
        /// </summary>
        /// <param name="data">The data the license info is stored in.</param>
        /// <returns>LicenseState enum</returns>
        private static LicenseState GetLicenseState(LicenseStoreBackendData data)
        {
            // An expiry date in the past, or 20 or more years ahead, is never Valid. With a
            // non-blank Id it is Expired, which Available still accepts; otherwise it is None.
            if (DateTime.Now > data.ExpirationDate || data.ExpirationDate >= DateTime.Now.AddYears(20))
            {
                Log.Verbose(LogModule.Readonly, "License state 1");
                if (!string.IsNullOrWhiteSpace(data.Id))
                {
                    return LicenseState.Expired;
                }

                return LicenseState.None;
            }
            else if (data.LastCheckDate > DateTime.Now || data.LastCheckDate < DateTime.Now.AddMonths(-3))
            {
                Log.Verbose(LogModule.Readonly, "License state 2");
                return LicenseState.None;
            }
            else if (string.IsNullOrWhiteSpace(data.Id))
            {
                Log.Verbose(LogModule.Readonly, "License state 3");
                return LicenseState.None;
            }
            else if (!data.Id.Contains("-"))
            {
                Log.Verbose(LogModule.Readonly, "License state 4");
                return LicenseState.None;
            }
            else if (string.IsNullOrWhiteSpace(data.Serial))
            {
                Log.Verbose(LogModule.Readonly, "License state 5");
                return LicenseState.None;
            }

            Log.Verbose(LogModule.Readonly, "License state 6");
            return LicenseState.Valid;
        }

        /// <summary>
        /// Clears the specified license store data.
        /// </summary>
        /// <param name="data">The extended license data.</param>
        public static void Clear(this LicenseStoreBackendData data)
        {
            data.Id = String.Empty;
            data.Subscription = String.Empty;
            // After Clear, both dates are MinValue, so GetLicenseState sees an expired date with a
            // blank Id and returns None.
            data.LastCheckDate = DateTime.MinValue;
            data.ExpirationDate = DateTime.MinValue;
            data.Serial = String.Empty;
            data.IsBeta = false;
            data.UserName = String.Empty;
            data.Email = String.Empty;
        }

        /// <summary>
        /// Resolves the product state of the specified license store data.
        /// </summary>
        /// <param name="data">The extended license store data.</param>
        /// <returns>the product state of the license</returns>
        public static LicenseStoreBackendProduct Product(this LicenseStoreBackendData data)
        {
            // Expired maps to Free, the same as None.
            if (LicenseStoreBackendDataExtension.GetLicenseState(data) != LicenseState.Valid){
                return LicenseStoreBackendProduct.Free;
            }

            return LicenseStoreBackendProduct.Pro;
        }

        /// <summary>
        /// Determines whether the specified license store data is available.
        /// </summary>
        /// <param name="data">The extended license store data.</param>
        /// <returns>true is available</returns>
        public static bool Available(this LicenseStoreBackendData data)
        {
            LicenseState state = GetLicenseState(data);
            // Expired counts as available, so a lapsed license is reported as present even though
            // Product returns Free.
            return state == LicenseState.Valid || state == LicenseState.Expired;
        }  
    }
}
