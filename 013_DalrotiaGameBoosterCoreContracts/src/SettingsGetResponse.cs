/*
 * Reply carrying a setting's value as a string.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class SettingsGetResponse : DefaultResponse
    {
        public string Value { get; set; }
    }
}
