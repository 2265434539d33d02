/*
 * Argument class holding a single Wait flag.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class UpdateAmeStatusArgs
    {
        public bool Wait { get; set; }
    }
}
