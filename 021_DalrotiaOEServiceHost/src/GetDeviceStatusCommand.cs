/*
 * Builds the report that describes this computer, the agent and the status of its services.
 * ComputerAndServicesInfo is a data contract whose member names set the serialized keys, such as
 * deviceid and rndsnr. The MEF-exported factory fills it from product, device and settings
 * singletons plus the injected status provider container, and turns null strings into empty ones.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using System.Runtime.Serialization;

namespace Dalrotia.OE.ServiceHost
{
    [DataContract]
    public class ComputerAndServicesInfo
    {
        [DataMember(Name = "agentVersion")]
        public string AgentVersion { get; set; }

        [DataMember(Name = "language")]
        public string Language { get; set; }

        [DataMember(Name = "os")]
        public string Os { get; set; }

        [DataMember(Name = "name")]
        public string DeviceName { get; set; }

        [DataMember(Name = "type")]
        public string DeviceType { get; set; }

        [DataMember(Name = "deviceid")]
        public string DeviceId { get; set; }

        [DataMember(Name = "rndsnr")]
        public string RandomSerialNumber { get; set; }

        [DataMember(Name = "osversion")]
        public string OsVersion { get; set; }

        /// <summary>
        /// Not given a default like the strings, so whatever GetDeviceStatus returns is serialized
        /// as it is.
        /// </summary>
        [DataMember(Name = "services")]
        public DeviceStatus Services { get; set; }

        [DataMember(Name = "downloadSource")]
        public string DownloadSource { get; set; }

        [DataMember(Name = "partnerId")]
        public string PartnerId { get; set; }
    }

    [Export(typeof(IComputerAndServiceInfoFactory))]
    public class ComputerAndServicesInfoFactory : IComputerAndServiceInfoFactory
    {
        private readonly IServiceStatusProviderContainer serviceStatusProviderContainer;

        [ImportingConstructor]
        public ComputerAndServicesInfoFactory(IServiceStatusProviderContainer serviceStatusProviderContainer)
        {
            this.serviceStatusProviderContainer = serviceStatusProviderContainer;
        }

        public ComputerAndServicesInfo CreateComputerAndServicesInfo()
        {
            // Device, product and download fields fall back to an empty string when their source
            // is null, and Os and PartnerId are fixed values. OsVersion is the dotted Windows
            // version, for example 10.0.19045.0.
            var response = new ComputerAndServicesInfo
            {
                AgentVersion = OeProductInfo.Instance.Version.ToString(),
                Language = OeProductInfo.Instance.Culture.GetShortLanguageWithDash(),
                Os = "windows",
                OsVersion = Environment.OSVersion.Version.ToString(),
                DeviceId = DeviceInformation.Instance.DeviceId ?? string.Empty,
                RandomSerialNumber = AvProductInfo.ProductId ?? string.Empty,
                DeviceName = DeviceInformation.Instance.DeviceName ?? string.Empty,
                DeviceType = DeviceInformation.Instance.DeviceType ?? string.Empty,
                DownloadSource = GetDownloadSource() ?? string.Empty,
                PartnerId = "dalrotia",
                Services = serviceStatusProviderContainer.GetDeviceStatus()
            };
            return response;
        }

        /// <summary>
        /// Reads the download source from the shared settings; the caller replaces null with an
        /// empty string.
        /// </summary>
        private string GetDownloadSource()
        {
            return OeSharedSettings.DownloadSource;
        }
    }
}
