/*
 * Adapts the Mixpanel library's logging interface to the bootstrapper's logger. Every message goes
 * through SafeFormat first. Error and Fatal are written at warning level, so messages from the
 * library never reach the bootstrapper log as errors.
 */
using System;
using System.Linq;
using Dalrotia.Common.Mixpanel.Logging;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using ILogger = Dalrotia.Spotlight.Bootstrapper.Logging.ILogger;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Mixpanel
{
    [ExportEx(typeof(IMixpanelLogger))]
    public class MixpanelLogger : IMixpanelLogger, Dalrotia.Common.Mixpanel.Logging.ILogger
    {
        private readonly ILogger _logger;

        public MixpanelLogger(Dalrotia.Spotlight.Bootstrapper.Logging.ILogger<MixpanelLogger> logger)
        {
            _logger = logger;
        }

        public string Name => nameof(MixpanelLogger);

        public void Debug(string message, params object[] args)
        {
            _logger.Debug(SafeFormat(message, args));
        }

        public void Info(string message, params object[] args)
        {
            _logger.Info(SafeFormat(message, args));
        }

        public void Warn(string message, params object[] args)
        {
            _logger.Warn(SafeFormat(message, args));
        }

        public void Warn(Exception exception, string message, params object[] args)
        {
            _logger.Warn(exception, SafeFormat(message, args));
        }

        /// <summary>
        /// Written as a warning, like the Fatal overloads below.
        /// </summary>
        public void Error(string message, params object[] args)
        {
            _logger.Warn(SafeFormat(message, args));
        }

        public void Error(Exception exception, string message, params object[] args)
        {
            _logger.Warn(exception, SafeFormat(message, args));
        }

        public void Fatal(string message, params object[] args)
        {
            _logger.Warn(SafeFormat(message, args));
        }

        public void Fatal(Exception exception, string message, params object[] args)
        {
            _logger.Warn(exception, SafeFormat(message, args));
        }

        /// <summary>
        /// Without args the message is returned as-is, so braces in plain text are left alone. A
        /// bad format, such as "x {1}" with one argument, makes string.Format throw. The catch then
        /// returns "x {1}, args: 5", with null arguments joined as empty text.
        /// </summary>
        private static string SafeFormat(string message, object[] args)
        {
            if (args == null || !args.Any())
            {
                return message;
            }

            try
            {
                return string.Format(message, args);
            }
            catch
            {
                return message + ", args: " + string.Join(", ", args.Select(arg => arg?.ToString()).ToArray());
            }
        }
    }
}
