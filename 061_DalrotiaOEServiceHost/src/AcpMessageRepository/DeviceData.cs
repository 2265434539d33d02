using System.Collections.Generic;

using System.Runtime.Serialization;

using Dalrotia.OE.WinCore;
using Dalrotia.Acp.Resources.ConnectServices;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    /// <summary>
    /// Device class.
    /// </summary>
    [DataContract(Name = "devices")]
    public class DeviceData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Dalrotia.OE.ServiceHost.AcpMessageRepository.DeviceData"/> class.
        /// </summary>
        public DeviceData()
        {
            // Always start with an empty list so the repository can append app instances without a
            // null check.
            InstanceData = new List<AppInstanceData>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Dalrotia.OE.ServiceHost.AcpMessageRepository.DeviceData"/> class.
        /// </summary>
        /// <param name="device">Device.</param>
        public DeviceData(Dalrotia.Acp.Resources.ConnectServices.Device device) : this()
        {
            Name = GetDeviceName(device);
            Alias = device.Alias;
            Type = device.Type;
            Os = device.Os;
            // Order is 0 for the device this service runs on and 1 for others, letting the
            // launcher list the local device first; with no hardware id it stays 0.
            if (device.HardwareId != null)
            {
                // Hardware ids compare case-insensitively under the current culture.
                Order = device.HardwareId.Equals(DeviceInformation.Instance.DeviceId, System.StringComparison.CurrentCultureIgnoreCase) ? 0 : 1;
            }
            // A missing hidden flag leaves Hidden false.
            if (device.Hidden.HasValue)
            {
                Hidden = device.Hidden.Value;
            }
            // A null Locked value maps to false.
            Locked = device.Locked.GetValueOrDefault() == true && device.Locked.HasValue;
        }

        /// <summary>
        /// Gets or sets the type of the device. The data represented by member 'type'.
        /// </summary>
        /// <value>The type.</value>
        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the os of the device. The data represented by member 'os'.
        /// </summary>
        /// <value>The os.</value>
        [DataMember(Name = "os")]
        public string Os { get; set; }

        /// <summary>
        /// Gets or sets the name of the device. The data represented by member 'name'.
        /// </summary>
        /// <value>The name.</value>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the alias of the device. The data represented by member 'alias'.
        /// </summary>
        /// <value>The alias.</value>
        [DataMember(Name = "alias")]
        public string Alias { get; set; }

        /// <summary>
        /// Gets or sets the order of the device. The data represented by member 'order'.
        /// </summary>
        /// <value>The order.</value>
        [DataMember(Name = "order")]
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the hidden state of the device. The data represented by member 'hidden'.
        /// </summary>
        /// <value>The hidden.</value>
        [DataMember(Name = "hidden")]
        public bool Hidden { get; set; }

        /// <summary>
        /// Gets or sets the information about the app instance of the device. The data represented by member 'app_instances'.
        /// </summary>
        /// <value>The instance data.</value>
        [DataMember(Name = "app_instances")]
        public List<AppInstanceData> InstanceData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is locked. The data represented by member 'locked'.
        /// </summary>
        /// <value>true if locked; otherwise, false.</value>
        [DataMember(Name = "locked")]
        public bool Locked { get; set; }

        private string GetDeviceName(Dalrotia.Acp.Resources.ConnectServices.Device device)
        {
            if (!string.IsNullOrEmpty(device.Name))
            {
                return device.Name;
            }

            // With no name, falls back to brand and model, e.g. "Acme" and "X1" give "Acme X1"; if
            // both are null the result is a single space.
            return device.Brand + " " + device.Model;
        }
    }
}
