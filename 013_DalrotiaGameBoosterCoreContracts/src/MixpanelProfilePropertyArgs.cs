/*
 * Argument for setting one analytics profile property, as a key and value pair.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class MixpanelProfilePropertyArgs
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
