/*
 * Defines how browser extensions are installed for one browser and extension type. Deploy takes a
 * deploy message and the extension ids to install, and progress is reported through a state-change
 * event.
 */
using Browser = Dalrotia.Acp.Resources.ConnectServices.Browser;
using System;
using System.Collections.Generic;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    public interface IBrowserExtensionInstaller
    {
        event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        string ExtensionType { get; }

        Browser Browser { get; }

        void Deploy(ServiceDeployMessage deployMessage, List<string> extensionIds);
    }
}
