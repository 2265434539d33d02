 /*
  * Serializable category results as a list of key/value dictionaries, plus the
  * CleanerCategoryItems enum.
  */
 using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public enum CleanerCategoryItems
    {
        CategoryName = 0,
        Checked = 1,
        /// <summary>
        /// Implicit values continue the count: DefaultValue is 2, ItemsCount 3, ItemsCheckedCount
        /// 4.
        /// </summary>
        DefaultValue,
        ItemsCount,
        ItemsCheckedCount
    };

    [Serializable()]
    public class CleanerCategoriesResponse : DefaultResponse
    {
        public List<DictionaryResponse> Categories { get; set; }
    }
}
