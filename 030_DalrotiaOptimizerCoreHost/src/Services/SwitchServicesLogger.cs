using System.Collections.Generic;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    /// <summary>
    /// implements a log for the switch services event
    /// </summary>
    public class SwitchServicesLogger
    {
        /// <summary>
        /// Collects progress lines for polling; Read returns only the lines added since the
        /// previous Read.
        /// </summary>
        private List<string> log = new List<string>();
        private int position;
        private int percentage;

        /// <summary>
        /// adds a log entry to the list
        /// </summary>
        /// <param name="logString">string to add</param>
        /// <param name="percentage">progress bar in % </param>
        public void Add( string logString, int percentage )
        {
            // No locking; Add runs on activation threads while Read may run elsewhere, so the list
            // is shared between them.
            log.Add(logString);
            this.percentage = percentage;
        }

        /// <summary>
        /// reads the log entries added since the last read
        /// </summary>
        /// <returns>new log entries</returns>
        public SwitchServicesProgress Read()
        {
            var returnvalue = new SwitchServicesProgress
            {
                Response = EResponse.InProgress,
                Percentage = percentage
            };

            var oldPosition = position;
            // Moving the read position forward before copying means each line is returned exactly
            // once, even across many polls.
            position = log.Count;
            
            if ( position > oldPosition )
            {
                for ( int i = oldPosition; i < position; i++ )
                {
                    returnvalue.Log.Add( log[i] );
                }
                
            }
            // Any percentage of 100 or more is capped at 100 and marks the switch as Finished.
            if ( returnvalue.Percentage >= 100 )
            {
                returnvalue.Response = EResponse.Finished;
                returnvalue.Percentage = 100;
            }
            return returnvalue;
        }
    }
}
