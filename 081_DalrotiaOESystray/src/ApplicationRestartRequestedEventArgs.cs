/*
 * Event data for a requested application restart, holding the command-line parameters given to the
 * constructor and settable only there.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.OE.Systray
{
    public class ApplicationRestartRequestedEventArgs : EventArgs
    {
        public ApplicationRestartRequestedEventArgs(IEnumerable<string> commandLineParameters)
        {
            CommandLineParameters = commandLineParameters;
        }

        public IEnumerable<string> CommandLineParameters { get; private set; }
    }
}
