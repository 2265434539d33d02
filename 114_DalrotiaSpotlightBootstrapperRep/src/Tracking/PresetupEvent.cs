/*
 * An event parsed from the command line: its name, its UTC time, and its typed properties.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.ReportingTool.Tracking
{
    public class PresetupEvent
    {
        public string Name { get; set; }

        public DateTime Time { get; set; }

        public Dictionary<string, object> Properties { get; set; }
    }
}
