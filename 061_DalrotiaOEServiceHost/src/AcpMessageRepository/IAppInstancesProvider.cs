/*
 * Declares a source of app-instance change events, plus lookups that map an app prototype string
 * to a full name and to a license type.
 */
using System;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.RemoteResources;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IAppInstancesProvider
    {
        event EventHandler<AppInstancesChangedEventArgs> AppInstanceChanged;

        string GetFullName(string appPrototype);

        string GetLicenseType(string prototype);
    }
}
