/*
 * Declares a repository of UI tabs that can be refreshed for one user, identified by a user SID
 * string; the upgrade notifier calls it after changes.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.ServiceHost.AcpMessageRepository;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IUiTabRepository
    {
        void Refresh(string userSid);
    }
}
