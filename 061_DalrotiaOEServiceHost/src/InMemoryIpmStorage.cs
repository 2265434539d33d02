/*
 * Keeps IPM resources in a process-local dictionary keyed by resource Id, so entries last only as
 * long as the instance does.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.ServiceHost.AcpMessageRepository;

namespace Dalrotia.OE.ServiceHost
{
    // Not exported (build): the host's IIpmStorage is PersistentIpmStorage, which keeps the last IPM across restarts.
    public class InMemoryIpmStorage : IIpmStorage
    {
        /// <summary>
        /// An existing entry with the same Id is overwritten rather than rejected.
        /// </summary>
        public void Save(Resource<WinCore.Interface.Acp.ResourceTypes.Ipm> ipm)
        {
            ipmDictionary[ipm.Id] = ipm;
        }

        /// <summary>
        /// Returns false when no entry has that Id.
        /// </summary>
        public bool Delete(string id)
        {
            return ipmDictionary.Remove(id);
        }

        public List<Resource<WinCore.Interface.Acp.ResourceTypes.Ipm>> ReadAll()
        {
            // ToList copies the values, so later saves or deletes don't alter a list already
            // returned; its order is not guaranteed.
            return ipmDictionary.Values.ToList();
        }

        private readonly Dictionary<string, Resource<WinCore.Interface.Acp.ResourceTypes.Ipm>> ipmDictionary = new Dictionary
            <string, Resource<WinCore.Interface.Acp.ResourceTypes.Ipm>>();
    }
}
