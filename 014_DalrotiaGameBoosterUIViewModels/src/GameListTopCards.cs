/*
 * Declares an empty public class with no members or behavior.
 */
namespace Dalrotia.GameBooster.UI.ViewModels
{
    public class GameListTopCards
    {
    }
}
