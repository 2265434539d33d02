/*
 * Exposes tracking settings kept in the common registry: the active tracking project, the token
 * tied to it, and a telemetry id that is created once and then persisted.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(ITrackingOptions))]
    public class TrackingOptions : ITrackingOptions
    {
        private readonly ICommonDalrotiaRegistry _commonDalrotiaRegistry;
        private readonly object _telemetryIdLockObject = new object();

        public TrackingOptions(ICommonDalrotiaRegistry commonDalrotiaRegistry)
        {
            _commonDalrotiaRegistry = commonDalrotiaRegistry;
        }

        /// <summary>
        /// Only the exact value "DEV" selects DEV. A missing key or any other value, including
        /// "dev", gives PROD.
        /// </summary>
        public TrackingProject TrackingProject => _commonDalrotiaRegistry.Read("trackingProject", "PROD") == "DEV" ? TrackingProject.DEV : TrackingProject.PROD;

        /// <summary>
        /// Looks up the enum field named after the current project and returns its
        /// MixpanelTrackingTokenAttribute token, or null when that field has no such attribute.
        /// </summary>
        public string TrackingToken => ((MixpanelTrackingTokenAttribute)Attribute.GetCustomAttribute(
            typeof(TrackingProject).GetField(TrackingProject.ToString()), typeof(MixpanelTrackingTokenAttribute)))?.TrackingToken;

        public string TelemetryId
        {
            get
            {
                // The lock keeps read, generate and write together within this instance, so
                // concurrent first calls get one shared id.
                lock (_telemetryIdLockObject)
                {
                    const string telemetryName = "telemetry";
                    var telemetryId = _commonDalrotiaRegistry.Read(telemetryName, string.Empty);
                    if (string.IsNullOrEmpty(telemetryId))
                    {
                        telemetryId = GenerateTelemetryId();
                        _commonDalrotiaRegistry.Write(telemetryName, telemetryId);
                    }

                    return telemetryId;
                }
            }
        }

        private string GenerateTelemetryId()
        {
            // The id is 32 hex digits plus the first 8 of a second GUID, giving a 40-character
            // lowercase id.
            return (Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N").Substring(0, 8)).ToLower();
        }
    }
}
