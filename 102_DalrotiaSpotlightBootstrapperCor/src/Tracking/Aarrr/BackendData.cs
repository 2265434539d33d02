/*
 * Loads user, device and license identifiers once, in the constructor, from a JSON value in the
 * security registry, and exposes them read-only for payload building.
 */
using System.Runtime.Serialization;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Aarrr
{
    [ExportEx(typeof(IBackendData), IfAlreadyExported = IfAlreadyExported.AppendNewImplementation)]
    internal class BackendData : IBackendData
    {
        public BackendData(
            IDalrotiaSecurityRegistry registry,
            IJsonSerializer jsonSerializer)
        {
            var aarrrBackendData = Collect(registry, jsonSerializer);
            // With no stored value or a null deserialization result, all three properties stay
            // null and IsEmpty is true.
            if (aarrrBackendData == null)
            {
                return;
            }

            this.UserId = aarrrBackendData.UserId;
            this.DeviceId = aarrrBackendData.DeviceId;
            this.LicenseType = aarrrBackendData.LicenseType;
        }

        public string UserId { get; }
        public string DeviceId { get; }
        public string LicenseType { get; }

        /// <summary>
        /// True if any one of the three identifiers is missing, not only when all of them are.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(this.UserId) || string.IsNullOrEmpty(this.DeviceId) || string.IsNullOrEmpty(this.LicenseType);

        private static BackendDataContainer Collect(IDalrotiaSecurityRegistry registry, IJsonSerializer serializer)
        {
            var backendData = registry.Read("ConnectServices", "AarrrBackendData", string.Empty);

            return string.IsNullOrEmpty(backendData) == false
                ? serializer.DeserializeObject<BackendDataContainer>(backendData)
                : null;
        }

        /// <summary>
        /// Data contract whose members keep their property names, UserId, DeviceId and LicenseType,
        /// under data contract rules.
        /// </summary>
        [DataContract]
        internal class BackendDataContainer
        {
            [DataMember]
            public string UserId { get; set; }

            [DataMember]
            public string DeviceId { get; set; }

            [DataMember]
            public string LicenseType { get; set; }
        }
    }
}
