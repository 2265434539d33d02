/*
 * Base class of the response types here, carrying only the outcome. A new instance holds Error,
 * the enum's zero value.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class DefaultResponse
    {
        public EResponse Response { get; set; }
    }
}
