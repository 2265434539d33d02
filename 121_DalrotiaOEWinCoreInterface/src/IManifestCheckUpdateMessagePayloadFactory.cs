/*
 * Builds a ManifestCheckUpdateMessagePayload from one boolean emptyManifestChecksum flag.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public interface IManifestCheckUpdateMessagePayloadFactory
    {
        ManifestCheckUpdateMessagePayload CreateUpdateMessagePayload(bool emptyManifestChecksum);
    }
}
