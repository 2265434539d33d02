/*
 * Settings read reply holding the value as a string.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class SettingsGetResponse : DefaultResponse
    {
        public string Value { get; set; }
    }
}
