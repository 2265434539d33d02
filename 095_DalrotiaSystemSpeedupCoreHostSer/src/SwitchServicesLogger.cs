/*
 * Buffers the progress of a service switch for polling clients: Add appends a line and records the
 * latest percentage, and Read returns only the lines added since the previous Read, moving its
 * position forward. A percentage of 100 or more makes Read report Completed with the value capped
 * at 100, otherwise Running. Clear empties the buffer and sets 100, so the next read reports
 * completion.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class SwitchServicesLogger
    {
        private List<String> log = new List<String>();
        /// <summary>
        /// Index of the first line not yet returned by Read; reset to 0 by Clear.
        /// </summary>
        private int position = 0;
        private int percentage = 0;

        /// <summary>Called by the power mode service (PowerModeService) when a switch is over: the lines are dropped and reads report it completed.</summary>
        public void Clear()
        {
            log.Clear();
            position = 0;
            percentage = 100;
        }

        public void Add(string logString, int percentage)
        {
            log.Add(logString);
            this.percentage = percentage;
        }

        /// <summary>
        /// Each line is handed out once, e.g. after three Adds the first Read returns all three and
        /// a second Read returns none.
        /// </summary>
        public SwitchServicesProgress Read()
        {
            SwitchServicesProgress progress = new SwitchServicesProgress();
            progress.Response = EResponse.Running;
            progress.Percentage = this.percentage;
            int oldposition = this.position;
            this.position = this.log.Count;
            if (this.position > oldposition)
            {
                for (int i = oldposition; i < this.position; i++)
                {
                    progress.Log.Add(this.log[i]);
                }
            }

            if (progress.Percentage >= 100)
            {
                progress.Response = EResponse.Completed;
                progress.Percentage = 100;
            }
            return progress;
        }
    }
}
