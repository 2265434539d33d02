/*
 * Names the possible outcomes of the global check: no failure, or the Windows service is not
 * running.
 */
namespace Dalrotia.GameBooster.UI.Common
{
    public enum GlobalCheckFailure
    {
        NoFailure,
        WindowsServiceNotRunning,
    }
}
