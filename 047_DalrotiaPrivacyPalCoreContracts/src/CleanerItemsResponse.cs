 /*
  * Serializable list of result items as key/value dictionaries, plus the CleanerResultItems enum.
  */
 using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public enum CleanerResultItems
    {
        Id = 0,
        Checked = 1,
        /// <summary>
        /// Takes the implicit value 2.
        /// </summary>
        DefaultValue,
    };

    [Serializable()]
    public class CleanerItemsResponse : DefaultResponse
    {
        public List<DictionaryResponse> Items { get; set; }
    }
}
