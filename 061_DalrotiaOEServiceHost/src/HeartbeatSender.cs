/*
 * Daily fan-out point: SendHeartbeat, marked ScheduledDailyAction, calls SendHeartbeat on each
 * imported IHeartbeatSender in turn and logs the start of each run at debug level.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.OE.WinCore.Utility;
using System;

namespace Dalrotia.OE.ServiceHost
{
    public class HeartbeatSender
    {
        [ImportingConstructor]
        public HeartbeatSender([ImportMany]IEnumerable<IHeartbeatSender> heartbeatSenders)
        {
            this.heartbeatSenders = heartbeatSenders;
        }

        private IEnumerable<IHeartbeatSender> heartbeatSenders;

        [ScheduledDailyAction]
        public void SendHeartbeat()
        {
            LoggerFacade.GetCurrentClassLogger().Debug("SendHeartbeat.");

            heartbeatSenders.ToList().ForEach(heartbeatSender =>
            {
                // Each sender runs in its own try block, so an exception from one sender is logged
                // and the remaining senders still run.
                try
                {
                    heartbeatSender.SendHeartbeat();
                }
                catch (Exception e)
                {
                    LoggerFacade.GetCurrentClassLogger().Error(e, "Not possible to track heartbeat");
                }
            });
        }
    }
}
