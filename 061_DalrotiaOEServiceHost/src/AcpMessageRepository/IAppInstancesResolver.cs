/*
 * Declares lookup of resolved app instances by prototype string, by app instance resource, or all
 * at once. Three events carry a ResolvedAppInstance on creation, change or relationship change.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IAppInstancesResolver
    {
        event EventHandler<EventArgs<ResolvedAppInstance>> AppInstanceCreated;
        event EventHandler<EventArgs<ResolvedAppInstance>> AppInstanceChanged;
        event EventHandler<EventArgs<ResolvedAppInstance>> AppInstanceRelationshipsChanged;

        ResolvedAppInstance Get(string prototype);
        ResolvedAppInstance Get(Resource<AppInstance> appInstance);
        IEnumerable<ResolvedAppInstance> GetAll();
    }
}
