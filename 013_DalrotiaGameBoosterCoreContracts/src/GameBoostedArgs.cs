/*
 * Event argument carrying how long a game stayed boosted.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class GameBoostedArgs
    {
        public TimeSpan Duration { get; set; }
    }
}
