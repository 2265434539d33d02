/*
 * Adds a logging helper that records a button click as an info message naming the button.
 */
using Dalrotia.Spotlight.Bootstrapper.Logging;


namespace Dalrotia.Spotlight.Bootstrapper.Extensions;

internal static class LoggerExtensions
{
    public static void ButtonClick(this ILogger logger, string buttonName)
    {
        logger.Info($"Button clicked: {buttonName}");
    }
}
