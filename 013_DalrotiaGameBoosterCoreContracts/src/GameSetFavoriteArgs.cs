/*
 * Argument for IGameService.SetFavorite: the game's Id and the new favorite flag.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class GameSetFavoriteArgs
    {
        public long Id { get; set; }
        public bool Value { get; set; }
    }
}
