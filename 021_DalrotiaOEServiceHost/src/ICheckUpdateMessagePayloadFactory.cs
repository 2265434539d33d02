/*
 * Contract for building update-check payloads; CheckUpdateMessagePayloadFactory exports it through
 * MEF.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface ICheckUpdateMessagePayloadFactory
    {
        CheckUpdateMessagePayload CreateUpdateMessagePayload(string usedSid, bool emptyManifestChecksum);
    }
}
