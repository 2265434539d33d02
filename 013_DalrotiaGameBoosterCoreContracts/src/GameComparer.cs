/*
 * Equality for Game: Name and PathIcon must match ignoring case. After that, Steam games also need
 * an equal LauncherId, BigFish games need nothing more, and all other games need an equal
 * Publisher.
 */
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.Contracts
{
    public class GameComparer : IEqualityComparer<Game>
    {
        public bool Equals(Game x, Game y)
        {
            if (string.Equals(x.Name, y.Name, System.StringComparison.InvariantCultureIgnoreCase))
            {
                if (string.Equals(x.PathIcon, y.PathIcon, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only x's StartMode is checked. For example, a Steam x against a Local y with
                    // the same name and icon is judged by LauncherId alone.
                    if (x.StartMode == Game.StartModes.BigFish || x.StartMode == Game.StartModes.Steam)
                    {
                        if (x.StartMode == Game.StartModes.Steam)
                            return x.LauncherId.Equals(y.LauncherId);
                        return true;
                    }
                    return string.Equals(x.Publisher, y.Publisher, System.StringComparison.InvariantCultureIgnoreCase);
                }
                return false;
            }
            return false;
        }

        public int GetHashCode(Game obj)
        {
            // Upper-cased so the hash agrees with the case-insensitive checks in Equals, and it
            // uses only the two fields every branch there compares. A null Name or PathIcon
            // throws.
            return (obj.Name.ToUpperInvariant() + obj.PathIcon.ToUpperInvariant()).GetHashCode();
        }
    }
}
