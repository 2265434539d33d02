/*
 * Maps service identifiers to their current status. UpdateChangedStatus compares each status
 * checksum with a caller-supplied checksum map and replaces the entries that match with
 * NoChangeServiceStatus. HasChanged then reports whether any entry was left unreplaced.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable", Justification = "SerializableAttribute is not needed here (it's derived by dictionary). MSDN says that this warning can be suppressed as long as the class is no exception class - and this class is no exception class.")]
    public class DeviceStatus : Dictionary<string, IServiceStatus>
    {
        /// <summary>
        /// Returns an empty string when the key is missing or its status is null, but returns null
        /// when the status has a null CheckSum.
        /// </summary>
        internal string GetChecksum(string serviceIdentifier)
        {
            if (ContainsKey(serviceIdentifier))
            {
                var serviceStatus = this[serviceIdentifier];
                if (serviceStatus != null)
                {
                    return serviceStatus.CheckSum;
                }
            }
            return string.Empty;
        }

        internal void UpdateChangedStatus(Dictionary<string, string> checksums)
        {
            // Locks the passed dictionary itself, so callers that lock the same instance cannot
            // modify it while it is read here.
            lock (checksums)
            {
                foreach (var checksum in checksums)
                {
                    // The DeviceStatus contains a key of <serviceIdentifier>
                    if (ContainsKey(checksum.Key) && this[checksum.Key] != null && this[checksum.Key].CheckSum != null && this[checksum.Key].CheckSum.Equals(checksum.Value))
                    {
                        // Assigning to this dictionary is allowed here because the loop enumerates
                        // the checksums map, not this dictionary.
                        this[checksum.Key] = new NoChangeServiceStatus(checksum.Value); //Sets the state to NoChange
                    }
                }
            }
        }

        /// <summary>
        /// An empty status dictionary reports no change.
        /// </summary>
        internal bool HasChanged()
        {
            foreach (var serviceStatus in this.Values)
            {
                if (!(serviceStatus is NoChangeServiceStatus))
                    return true;
            }
            return false;
        }
    }
}
