/*
 * Flag set of weekdays with one bit each, so Monday | Friday is 0x11 and all seven together make
 * 0x7F.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Flags]
    public enum DaysOfWeek
    {
        Monday    = 0x01,
        Tuesday   = 0x02,
        Wednesday = 0x04,
        Thursday  = 0x08,
        Friday    = 0x10,
        Saturday  = 0x20,
        Sunday    = 0x40
    }
}
