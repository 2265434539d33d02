/*
 * Event data for the boot-time ready event, carrying three independent bool flags that handlers
 * read.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public class BootTimeReadyEventArgs : EventArgs
    {

        public bool Optimized
        {
            get;
            set;
        }

        public bool UltraOptimized
        {
            get;
            set;
        }

        public bool Notify
        {
            get;
            set;
        }
        
    }
}
