/*
 * Argument for IDefragService.Defrag: the paths of the favorite games.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class DefragArgs
    {
        public List<string> FavoriteGamesPaths { get; set; }
    }
}
