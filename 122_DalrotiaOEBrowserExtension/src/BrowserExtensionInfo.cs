/*
 * Pairs a key with a settings dictionary. The indexer reads one setting directly, so a missing
 * name throws KeyNotFoundException, and a null dictionary throws NullReferenceException.
 */
namespace Dalrotia.OE.BrowserExtension
{
    using System.Collections.Generic;

    public class BrowserExtensionInfo
    {
        private KeyValuePair<string, Dictionary<string, string>> data;

        public BrowserExtensionInfo(string key, Dictionary<string, string> value)
        {
            this.data = new KeyValuePair<string, Dictionary<string, string>>(key, value);
        }

        public string Key
        {
            get { return this.data.Key; }
        }

        public Dictionary<string, string> Settings
        {
            get { return this.data.Value; }
        }

        public string this[string index]
        {
            get
            {
                return this.data.Value[index];
            }
        }
    }
}
