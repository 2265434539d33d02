/*
 * Declares storage for Ipm resources: save one, delete by id with a bool result, and read all.
 */
using System.Collections.Generic;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IIpmStorage
    {
        void Save(Resource<Ipm> ipm);

        bool Delete(string id);

        List<Resource<Ipm>> ReadAll();
    }
}
