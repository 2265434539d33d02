/*
 * Reply carrying a list of games, the result type of GetGames and DetectAllGames.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class GameListResponse : DefaultResponse
    {
        public List<Game> Games { get; set; }
    }
}
