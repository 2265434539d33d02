/*
 * Plain settable record for one event: an identifier, a date, and five further numeric fields
 * stored as long values.
 */
using System;

namespace Dalrotia.OE.AvConnector
{
    public class AvEvent
    {
        public long EventId { get; set; }
        public long Source { get; set; }
        public long TypeName { get; set; }
        public long Type { get; set; }
        public long Task { get; set; }
        public DateTime Date { get; set; }
        public long Message { get; set; }
    }
}
