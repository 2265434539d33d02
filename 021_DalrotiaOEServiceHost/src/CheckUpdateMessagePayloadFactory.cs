/*
 * Builds the update-check payload from process-wide product and device information, the
 * DownloadSource app setting and a checksum taken from the user's stored manifest.
 * CreateUpdateMessagePayload is the only public entry point. It reads the checksum only when the
 * caller does not ask for an empty one, and ManifestContainsNoChecksum guards the parse. Missing
 * pieces are sent as empty strings rather than nulls.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System.ComponentModel.Composition;
    using System.Configuration;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Extensions;
    using Dalrotia.OE.WinCore.Utility;
    using ServiceStack.Text;

    [Export(typeof (ICheckUpdateMessagePayloadFactory))]
    public class CheckUpdateMessagePayloadFactory : ICheckUpdateMessagePayloadFactory
    {
        /// <summary>
        /// May be null, in which case GetManifestChecksum returns an empty checksum instead of
        /// failing.
        /// </summary>
        private readonly IManifestStorage manifestStorage;

        [ImportingConstructor]
        public CheckUpdateMessagePayloadFactory(IManifestStorage manifestStorage)
        {
            this.manifestStorage = manifestStorage;
        }

        public CheckUpdateMessagePayload CreateUpdateMessagePayload(string userSid, bool sendEmptyManifestChecksum)
        {
            // When sendEmptyManifestChecksum is true, the manifest is never loaded; an absent
            // DownloadSource setting becomes an empty string.
            return new CheckUpdateMessagePayload
            {
                AgentVersion = OeProductInfo.Instance.Version.ToString(),
                Language = OeProductInfo.Instance.Culture.GetShortLanguageWithDash(),
                Os = "windows",
                DownloadSource = this.GetDownloadSource() ?? string.Empty,
                DeviceId = DeviceInformation.Instance.DeviceId,
                ManifestChecksum = sendEmptyManifestChecksum ? string.Empty : this.GetManifestChecksum(userSid)
            };
        }

        private string GetDownloadSource()
        {
            return ConfigurationManager.AppSettings["DownloadSource"];
        }

        private string GetManifestChecksum(string userSid)
        {
            if (this.manifestStorage == null)
            {
                return string.Empty;
            }

            JsonObject manifestData = this.manifestStorage.LoadManifestData(userSid);

            if (ManifestContainsNoChecksum(manifestData))
            {
                return string.Empty;
            }

            // The "data" entry is itself a JSON string, so it is parsed a second time to reach its
            // "checksum" field.
            string manifestChecksum = 
                JsonSerializer.DeserializeFromString<JsonObject>(manifestData.Child("data")).Child("checksum");

            LoggerFacade.GetCurrentClassLogger().Debug("checkSum is {0}", manifestChecksum);

            return manifestChecksum;
        }

        private bool ManifestContainsNoChecksum(JsonObject manifestData)
        {
            // The checks short-circuit, so a null manifest or a missing "data" key never reaches
            // Child. The checksum test is a substring Contains on the raw "data" text, so any
            // occurrence of that text passes.
            return manifestData == null ||
                       !manifestData.ContainsKey("data") ||
                       !manifestData.Child("data").Contains("checksum");
        }
    }
}
