/*
 * Maps service identifiers to their status and marks entries as unchanged when a reported checksum
 * matches. UpdateChangedStatus replaces matching entries with NoChangeServiceStatus. HasChanged
 * then reports whether any entry still holds something else. GetChecksum reads an entry's
 * checksum, or returns an empty string.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Dalrotia.OE.WinCore.Interface
{
    [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable",
        Justification =
            "SerializableAttribute is not needed here (it's derived by dictionary). MSDN says that this warning can be suppressed as long as the class is no exception class - and this class is no exception class.")]
    public class DeviceStatus : Dictionary<string, IServiceStatus>
    {
        public string GetChecksum(string serviceIdentifier)
        {
            // A missing key and a null entry both give string.Empty, never null.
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

        public void UpdateChangedStatus(Dictionary<string, string> checksums)
        {
            // Locks the incoming dictionary, not this one, so it only excludes other code that
            // locks the same checksums object.
            lock (checksums)
            {
                foreach (var s in checksums)
                {
                    var key = s.Key;
                    if (this.ContainsKey(key))
                    {
                        var checksum = s.Value;

                        // A null entry becomes a no-change marker with a null checksum only when
                        // the incoming checksum is also null; otherwise it stays null. Keys absent
                        // from this map are ignored.
                        if (this[key] == null)
                        {
                            // Null value means no cached status data (answer to a status request) is available
                            if (checksum == null)
                            {
                                this[key] = new NoChangeServiceStatus(null);
                            }
                        }
                        else if (!(this[key] is NoChangeServiceStatus) && !string.IsNullOrEmpty(this[key].CheckSum) &&
                            this[key].CheckSum.Equals(checksum))
                        {
                            // Update status data only with data offered by a checksum
                            this[key] = new NoChangeServiceStatus(checksum);
                        }
                    }
                }
            }
        }

        public bool HasChanged()
        {
            // Null entries count as changed, because null is not a NoChangeServiceStatus; an empty
            // map gives false.
            return this.Values.Any(entry => !(entry is NoChangeServiceStatus));
        }
    }
}
