/*
 * Lets code that uses System.Diagnostics trace event types log through an ILogger by mapping each
 * event type to the matching logger level.
 */
using System.Diagnostics;

namespace Dalrotia.Spotlight.Bootstrapper.Logging
{
    public static class TraceLoggerExtensions
    {
        public static void Write(this ILogger logger, TraceEventType eventType, string message)
        {
            switch (eventType)
            {
                case TraceEventType.Critical:
                    logger.Fatal(message);
                    break;
                case TraceEventType.Error:
                    logger.Error(message);
                    break;
                case TraceEventType.Warning:
                    logger.Warn(message);
                    break;
                case TraceEventType.Information:
                    logger.Info(message);
                    break;
                // Verbose and the activity types such as Start, Stop, Suspend, Resume and Transfer
                // all land here and are logged as Debug.
                default:
                    logger.Debug(message);
                    break;
            }
        }
    }
}
