/*
 * Serializable record of one registry entry: key and item strings, a RegistryValueKind, and the
 * value as object.
 */
using System;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class RegistryRestoreItem
    {
        public string Key { get; set; }
        public string Item { get; set; }
        public RegistryValueKind ValueKind { get; set; }
        public object Value { get; set; }
    }
}
