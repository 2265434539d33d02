/*
 * Reply carrying the status objects of several boost options in one list.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class BoostableStatesResponse:DefaultResponse
    {
        public List<BoostableState> BoostableStates { get; set; }
    }
}
