/*
 * Persists at most one IPM resource, the last one saved, as a single application property. Save
 * serializes the resource to JSON, encodes it as UTF-8 Base64 and overwrites the stored value;
 * reads reverse those steps. ReadAll and Delete both go through the same stored value, so Delete
 * only succeeds for the id currently stored.
 */
using Dalrotia.OE.WinCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Text;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.ServiceHost.AcpMessageRepository;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IIpmStorage))]
    public class PersistentIpmStorage : IIpmStorage
    {
        private readonly IDataStorage dataStorage;

        [ImportingConstructor]
        public PersistentIpmStorage(IDataStorage dataStorage)
        {
            this.dataStorage = dataStorage;
        }

        public void Save(Resource<Ipm> ipm)
        {
            string ipmSerialized = JsonSerializer.SerializeToString(ipm);
            string ipmBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(ipmSerialized));
            dataStorage.SetApplicationProperty("LastIpm", ipmBase64);
        }

        public bool Delete(string id)
        {
            Resource<Ipm> lastRipmResource = GetLastIpm();

            if (lastRipmResource == null)
            {
                return false;
            }

            // A different id leaves the stored IPM untouched and returns false.
            if (lastRipmResource.Id != id)
            {
                return false;
            }

            dataStorage.DeleteApplicationProperty("LastIpm");

            return true;
        }

        public List<Resource<Ipm>> ReadAll()
        {
            // The list holds either nothing or the one stored IPM.
            var result = new List<Resource<Ipm>>();

            Resource<Ipm> lastRipmResource = GetLastIpm();
            if (lastRipmResource != null)
            {
                result.Add(lastRipmResource);
            }

            return result;
        }

        private Resource<Ipm> GetLastIpm()
        {
            string lastIpmBase64Encoded = dataStorage.GetApplicationProperty("LastIpm");
            // A missing or empty property yields null, which callers treat as no stored IPM.
            if (string.IsNullOrEmpty(lastIpmBase64Encoded))
            {
                return null;
            }

            // Decoding mirrors Save: Base64 to UTF-8 text, then JSON back to the resource type.
            string lastIpmSerialized = Encoding.UTF8.GetString(Convert.FromBase64String(lastIpmBase64Encoded));
            return JsonSerializer.DeserializeFromString<Resource<Ipm>>(lastIpmSerialized);
        }
    }
}
