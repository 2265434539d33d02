/*
 * Runs a global check and reports which GlobalCheckFailure occurred, or NoFailure.
 */
namespace Dalrotia.GameBooster.UI.Common
{
    public interface IGameBoosterInfrastructureService
    {
        GlobalCheckFailure RunGlobalCheck();
    }
}
