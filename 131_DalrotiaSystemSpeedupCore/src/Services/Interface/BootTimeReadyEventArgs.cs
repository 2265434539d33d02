/*
 * Event data for BootTimeReady: whether boot was optimized or ultra-optimized, and whether to
 * notify.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public class BootTimeReadyEventArgs : EventArgs
    {

        public bool Optimized { get; set; }
        public bool UltraOptimized { get; set; }
        public bool Notify { get; set; }
    }
}
