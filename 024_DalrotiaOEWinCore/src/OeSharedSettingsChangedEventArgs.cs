/*
 * Event data naming a shared setting by its key and carrying its new string value, both settable
 * after construction.
 */
using System;

namespace Dalrotia.OE.WinCore
{
    public class OeSharedSettingsChangedEventArgs : EventArgs
    {
        public OeSharedSettingsChangedEventArgs(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }
}
