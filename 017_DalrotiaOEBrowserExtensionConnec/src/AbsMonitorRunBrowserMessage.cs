/*
 * Data contract carrying one RunBrowserAction, serialized under member name "e", with a
 * parameterless constructor for deserialization.
 */
using System;
using System.ComponentModel.Composition;

using Dalrotia.OE.WinCore;
using System.Runtime.Serialization;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    [DataContract]
    public class AbsMonitorRunBrowserMessage
    {
        [DataMember(Name = "e")]
        public RunBrowserAction Action { get; set; }
        public AbsMonitorRunBrowserMessage(){}

    }
}
