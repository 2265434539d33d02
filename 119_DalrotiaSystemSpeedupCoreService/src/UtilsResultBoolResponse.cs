/*
 * Serializable response carrying a single boolean result value.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class UtilsResultBoolResponse : DefaultResponse
    {
        public bool Value { get; set; }
    }
}
