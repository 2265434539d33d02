using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services
{
    /// <summary>
    /// Holds the power schemes sent between the user interface and the services; the list stays
    /// null unless a constructor creates it.
    /// </summary>
    public class PowerSchemeList
    {
        public PowerSchemeList()
        {
            // Left null so a deserializer or caller can decide whether a list exists.
            this.SchemeList = null;
        }
        public PowerSchemeList(bool initializeList)
        {
            if (initializeList)
                this.SchemeList = new List<PowerScheme>();
            else
                this.SchemeList = null;
        }

        /// <summary>
        /// Gets or sets the schemelist.
        /// List of all the power schemes.
        /// </summary>
        public List<PowerScheme> SchemeList { get; set; }
    }
}
