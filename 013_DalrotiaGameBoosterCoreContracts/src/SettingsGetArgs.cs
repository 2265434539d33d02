/*
 * Request for one setting by section and key, with a fallback Default and a flag to skip the
 * cache.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class SettingsGetArgs
    {
        public string Section { get; set; }
        public string Key { get; set; }
        public string Default { get; set; }
        public bool IgnoreCache { get; set; }
    }
}
