/*
 * Holds license details for display: version, license number, expiration date and last update.
 * Each property setter stores the value and then calls Update with the property name so bound
 * views refresh. The constructor fills them with fixed version and number strings, an expiration
 * one month from now and the current time as the last update.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using System;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class LicenseViewModel : ViewModel
    {
        #region Fields

        private string version;

        private string licenseNumber;

        private DateTime expirationDate;

        private DateTime lastUpdate;
            

        #endregion

        /// <summary>
        /// Assigns through the property setters rather than the fields, so each assignment also
        /// calls Update.
        /// </summary>
        void initializeLicenseInformation()
        {
            Version = "15.2.55.1020";
            LicenseNumber = "241153245-ASDR-000005";
            // Expiration is computed at construction time. For example, a view model built on the
            // 31st gets the last valid day of the next month when that month is shorter.
            ExpirationDate = DateTime.Now.AddMonths(1);
            LastUpdate = DateTime.Now;
        }

        #region Initialization

        public LicenseViewModel()
        {
            initializeLicenseInformation();
        }

        #endregion

        #region Properties

        public string Version
        {
            get { return version; }
            set
            {
                version = value;
                Update("Version");
            }
        }

        public string LicenseNumber
        {
            get { return licenseNumber; }
            set
            {
                licenseNumber = value;
                Update("LicenseNumber");
            }
        }

        public DateTime ExpirationDate
        {
            get { return expirationDate; }
            set
            {
                expirationDate = value;
                Update("ExpirationDate");
            }
        }

        public DateTime LastUpdate
        {
            get { return lastUpdate; }
            set
            {
                lastUpdate = value;
                Update("LastUpdate");
            }
        } 
        #endregion
    }
}
