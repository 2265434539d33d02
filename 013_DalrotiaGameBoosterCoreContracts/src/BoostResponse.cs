/*
 * Boost result that adds a BoostError to the shared Response field; a new instance starts at
 * NoError.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class BoostResponse : DefaultResponse
    {
        public BoostResponse()
        {
            Error = BoostError.NoError;
        }

        public BoostError Error { get; set; }
    }
}
