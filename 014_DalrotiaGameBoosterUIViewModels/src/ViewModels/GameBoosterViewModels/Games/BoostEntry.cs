/*
 * Declares an empty internal class with no members or behavior.
 */
namespace Dalrotia.GameBooster.UI.ViewModels.ViewModels.GameBoosterViewModels.Games
{
    internal class BoostEntry
    {
    }
}
