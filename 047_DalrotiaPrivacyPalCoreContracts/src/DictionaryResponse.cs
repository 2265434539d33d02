/*
 * Key/value payload as a list of pairs: keys can repeat, order is kept, and values are untyped
 * objects.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public class DictionaryResponse
    {
        public List<DictionaryResponseItem> Dictionary { get; set; }
    }

    [Serializable()]
    public class DictionaryResponseItem
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }
}
