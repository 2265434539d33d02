/*
 * Holds one row of a free-versus-pro comparison: a title, text for each edition and a three-state
 * ProFeature. The four derived flags are true only when that edition's text is blank, and the flag
 * state picks which one applies.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.UpgradeNow
{
    public class FeatureInfo
    {
        public string Title { get; set; }

        public string Pro { get; set; }

        public string Free { get; set; }

        public bool? ProFeature { get; set; }

        /// <summary>
        /// With blank Free text, a null or false ProFeature gives FreeAvailable, and true gives
        /// FreeUnAvailable.
        /// </summary>
        public bool FreeAvailable
        {
            get
            {
                return string.IsNullOrWhiteSpace(this.Free) && this.ProFeature.GetValueOrDefault() == false;
            }
        }

        public bool FreeUnAvailable
        {
            get
            {
                return string.IsNullOrWhiteSpace(this.Free) && this.ProFeature.GetValueOrDefault() == true;
            }
        }

        public bool ProAvailable
        {
            get
            {
                // With blank Pro text, any non-null ProFeature gives ProAvailable, and null gives
                // ProUnAvailable.
                return string.IsNullOrWhiteSpace(this.Pro) && this.ProFeature.HasValue;
            }
        }

        public bool ProUnAvailable
        {
            get
            {
                return string.IsNullOrWhiteSpace(this.Pro) && !this.ProFeature.HasValue;
            }
        }
    }
}
