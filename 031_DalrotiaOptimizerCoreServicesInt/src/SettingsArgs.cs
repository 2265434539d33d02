/*
 * Defines the settings write and read requests, each addressed by a section and a key.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class SettingsSetArgs : DefaultArgs
    {
        public string Section { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// On a read, Default holds a fallback string, and IgnoreCache is a flag about using a cache.
    /// </summary>
    [Serializable]
    public class SettingsGetArgs : DefaultArgs
    {
        public string Section { get; set; }
        public string Key { get; set; }
        public string Default { get; set; }
        public bool IgnoreCache { get; set; }
    }
}
