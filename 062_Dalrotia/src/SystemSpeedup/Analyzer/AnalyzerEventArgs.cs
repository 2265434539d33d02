/*
 * Base for analyzer events. Subclasses supply an event type and a parameter dictionary, and
 * ToString renders them for logging as "event_type" = "x" followed by ,"key" = "value" for each
 * parameter.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Analyzer
{
    internal abstract class AnalyzerEventArgs : EventArgs
    {
        public abstract string EventType { get; }

        public abstract Dictionary<string, string> GetParameters();

        public override string ToString()
        {
            var s = string.Format("\"event_type\" = \"{0}\"", EventType);
            foreach (var pair in GetParameters())
            {
                s += string.Format(",\"{0}\" = \"{1}\"", pair.Key, pair.Value);
            }
            return s;
        }
    }
}
