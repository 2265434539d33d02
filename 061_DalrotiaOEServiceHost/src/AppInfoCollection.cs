/*
 * Maps each key to a set of AppInfo entries, and a lookup returns the entry with the highest
 * DisplayVersion. Add creates the set for a key the first time that key is used. Remove deletes a
 * single entry, RemoveAll drops the key together with its set, and Clear drops every key.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class AppInfoCollection
    {
        private readonly Dictionary<string, HashSet<AppInfo>> appInfoDictionary =
            new Dictionary<string, HashSet<AppInfo>>();

        public bool TryGetValue(string key, out AppInfo appInfo)
        {
            if (!appInfoDictionary.TryGetValue(key, out var appInfoSet))
            {
                appInfo = null;
                return false;
            }

            // A key whose set has been emptied by Remove still exists in the dictionary, so this
            // yields null and the method returns false.
            appInfo = appInfoSet.OrderByDescending(a => a.DisplayVersion)
                .FirstOrDefault();

            return appInfo != null;
        }

        public void Add(string key, AppInfo appInfo)
        {
            if (!appInfoDictionary.ContainsKey(key))
            {
                appInfoDictionary[key] = new HashSet<AppInfo>();
            }

            // Adding an entry already present in the set, as judged by AppInfo equality, has no
            // effect.
            appInfoDictionary[key].Add(appInfo);
        }

        public void Remove(string key, AppInfo appInfo)
        {
            if (appInfoDictionary.ContainsKey(key) && appInfoDictionary[key].Contains(appInfo))
            {
                appInfoDictionary[key].Remove(appInfo);
            }
        }

        public void RemoveAll(string key)
        {
            appInfoDictionary.Remove(key);
        }

        public void Clear()
        {
            appInfoDictionary.Clear();
        }
    }
}
