/*
 * Keeps a connection alive by sending a ping each time the timeout timer raises Elapsed. The
 * constructor subscribes to that event once, so Start only has to configure the timer and Stop
 * only has to halt it. The parameterless Start chooses the timing: anonymous sessions read it from
 * shared settings, with fallbacks, while other sessions use the fixed default of one and two
 * seconds.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

using ITimeoutTimer = Dalrotia.OE.WinCore.Interface.ITimeoutTimer;
namespace Dalrotia.OE.Communicator
{
    [Export(typeof(IKeepConnectionOpenHandler))]
    public class KeepConnectionOpenHandler : IKeepConnectionOpenHandler
    {
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IPingSender pingSender;
        private readonly ITimeoutTimer timeoutTimer;
        private readonly IAcpOauthValidator acpOauthValidator;

        [ImportingConstructor]
        public KeepConnectionOpenHandler(IPingSender pingSender, ITimeoutTimer timeoutTimer, IAcpOauthValidator acpOauthValidator)
        {
            this.pingSender = pingSender;
            this.timeoutTimer = timeoutTimer;
            this.acpOauthValidator = acpOauthValidator;
            this.timeoutTimer.Elapsed += OnTimeoutTimerElapsed;
        }

        public void Start()
        {
            // Anonymous users get values from settings (35 s interval and a one-hour timeout when
            // a setting is missing or unparsable). Everyone else gets PollingValues' default of 1
            // and 2 seconds.
            var values = this.acpOauthValidator.IsAnonymous() ? this.GetPollingValues() : new KeepConnectionOpenHandler.PollingValues();
            Start(TimeSpan.FromSeconds(values.Interval), TimeSpan.FromSeconds(values.Timeout));
        }

        public void Start(TimeSpan interval, TimeSpan timeout)
        {
            // Stopping first lets Start be called repeatedly, each call restarting the timer with
            // the new values.
            timeoutTimer.Stop();
            timeoutTimer.Start(interval, timeout);
            logger.Value.Debug("Keep connection open started...");
        }

        public void Stop()
        {
            timeoutTimer.Stop();
            logger.Value.Debug("Stop keeping connection open.");
        }

        private void OnTimeoutTimerElapsed(object sender, EventArgs eventArgs)
        {
            logger.Value.Debug("Sending ping request...");
            // The result of SendAsync is neither awaited nor checked here.
            pingSender.SendAsync();
        }

        private PollingValues GetPollingValues()
        {
            int pollInterval;
            // A missing or non-numeric setting makes TryParse fail and falls back to 35 seconds. A
            // zero or negative value that parses is passed on unchanged.
            if (!Int32.TryParse(OeSharedSettingsAccessor.Instance.Get("KeepConnectionOpenHandlerPollInterval"), out pollInterval))
            {
                pollInterval = 35;
            }

            int pollTimeout;
            if (!Int32.TryParse(OeSharedSettingsAccessor.Instance.Get("KeepConnectionOpenHandlerPollTimeout"), out pollTimeout))
            {
                // Fallback of 3600 seconds.
                pollTimeout = (int)TimeSpan.FromHours(1).TotalSeconds;
            }

            return new PollingValues(pollInterval, pollTimeout);
        }

        /// <summary>
        /// Read-only pair of second counts. The parameterless constructor yields Interval 1 and
        /// Timeout 2.
        /// </summary>
        internal class PollingValues
        {
            public PollingValues()
                : this(1, 2)
            {
            }

            public PollingValues(int interval, int timeout)
            {
                this.Interval = interval;
                this.Timeout = timeout;
            }

            public int Interval { get; private set; }
            public int Timeout { get; private set; }
        }
    }
}
