/*
 * Builds the payload for a manifest update check from the shared download source, the device ID, a
 * checksum read from the stored manifest and a fixed partner ID. The composition container exports
 * it as the manifest payload factory interface and injects manifest storage through the importing
 * constructor.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(IManifestCheckUpdateMessagePayloadFactory))]
    public class ManifestCheckUpdateMessagePayloadFactory : IManifestCheckUpdateMessagePayloadFactory
    {
        private readonly IManifestStorage manifestStorage;

        [ImportingConstructor]
        public ManifestCheckUpdateMessagePayloadFactory(IManifestStorage manifestStorage)
        {
            this.manifestStorage = manifestStorage;
        }

        /// <summary>
        /// Passing true leaves ManifestChecksum empty without reading storage, and a null download
        /// source becomes an empty string.
        /// </summary>
        public ManifestCheckUpdateMessagePayload CreateUpdateMessagePayload(bool sendEmptyManifestChecksum)
        {
            return new ManifestCheckUpdateMessagePayload
            {
                DownloadSource = GetDownloadSource() ?? string.Empty,
                DeviceId = DeviceInformation.Instance.DeviceId,
                ManifestChecksum = sendEmptyManifestChecksum ? string.Empty : GetManifestChecksum(),
                PartnerId = "dalrotia"
            };
        }

        private string GetDownloadSource()
        {
            return OeSharedSettings.DownloadSource;
        }

        /// <summary>
        /// Yields an empty string when there is no storage or no checksum is found, so the payload
        /// field is never null from these paths.
        /// </summary>
        private string GetManifestChecksum()
        {
            if (manifestStorage == null)
            {
                return string.Empty;
            }

            JsonObject manifest = manifestStorage.LoadManifestData();

            if (ManifestContainsNoChecksum(manifest))
            {
                return string.Empty;
            }

            // The "data" value is itself a JSON text, so it is parsed again before "checksum" is
            // read (the value, not Child's escaped text).
            return JsonSerializer.DeserializeFromString<JsonObject>(manifest["data"]).Child("checksum");
        }

        /// <summary>
        /// The checksum test searches the data value's text rather than its parsed keys, and a null
        /// manifest or missing data key also counts as no checksum.
        /// </summary>
        private bool ManifestContainsNoChecksum(JsonObject manifestData)
        {
            return manifestData == null
                || !manifestData.ContainsKey("data")
                || !manifestData.Child("data").Contains("checksum");
        }
    }
}
