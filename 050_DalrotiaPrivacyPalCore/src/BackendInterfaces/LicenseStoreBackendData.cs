namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    using System;

    // ------------------------------------------------------------------
    public class LicenseStoreBackendData
    {
        /// <summary>
        /// Gets or sets a unique value for the subscription that was last checked agains the backend.
        /// This is the serial number of the license that was sent.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the product name (subscription) of the subscription that was last checked agains the backend.
        /// </summary>
        public string Subscription { get; set; }

        /// <summary>
        /// Gets or sets the timestamp, when the subscription status was last checked against the backend
        /// </summary>
        public DateTime LastCheckDate { get; set; }

        /// <summary>
        /// Gets or sets the expire date of the subscription that was last checked against the backend
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Gets or sets the human readable ID of the subscription that was last checked agains the backend.
        /// This is the serial number of the license that was sent.
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance of privacypal is a beta version.
        /// </summary>
        public bool IsBeta { get; set; }

        /// <summary>
        /// Gets or sets the username of the user that owns this license.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        public string Email { get; set; }
    }
}
