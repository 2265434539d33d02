/*
 * Reply carrying process names as plain strings.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class ProcessesResponse : DefaultResponse
    {
        public List<string> Processes { get; set; }
    }
}
