/*
 * Status reply holding how many rules were applied, as Int32.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public class PrivacyGetStatusResponse : DefaultResponse
    {
        public Int32 RulesApplied { get; set; }
    }
}
