/*
 * Data contract named ipms that describes a message to display: campaign and tracking ids, a
 * template URI with parameters, a duration, a category and an expiration date. Display type,
 * position and priority arrive as strings under their own keys. The typed enum properties have no
 * DataMember, and nothing in this class converts between the string and enum forms. IsExpired
 * parses the expiration string and treats a missing or unparseable value as already expired.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name = "ipms")]
    public class Ipm
    {
        public enum DisplayType
        {
            Html,
            Balloontip,
            // Members the service host (061) uses that the enum lacked.
            Native
        }

        public enum DisplayPosition
        {
            NotificationArea,
            Center,
            // Members the service host (061) uses that the enum lacked.
            FullScreen
        }

        public enum DisplayPriority
        {
            Max,
            High,
            Default,
            Low,
            Min,
        }

        /// <summary>
        /// String constants for the category key; AmeMessage is its only value here.
        /// </summary>
        public class DisplayCategory
        {
            public const string AmeMessage = "ame_message";
        }

        /// <summary>
        /// These three are not data members, so after deserialization they hold the first enum
        /// member (Html, Max, NotificationArea) until something sets them.
        /// </summary>
        public DisplayType Type { get; set; }
        public DisplayPriority Priority { get; set; }
        public DisplayPosition Position { get; set; }

        [DataMember(Name = "hardware_id")]
        public string HardwareId { get; set; }

        [DataMember(Name = "display_duration")]
        public int Duration { get; set; }

        [DataMember(Name = "template_uri")]
        public string TemplateUri { get; set; }

        [DataMember(Name = "tracking_id")]
        public string TrackingId { get; set; }

        [DataMember(Name = "campaign_id")]
        public string CampaignId { get; set; }

        [DataMember(Name = "template_parameters")]
        public Dictionary<string, string> TemplateParameters { get; set; }

        [DataMember(Name = "display_type")]
        public string SerializedDisplayType { get; set; }
        [DataMember(Name = "display_position")]
        public string SerializedPosition { get; set; }

        [DataMember(Name = "display_priority")]
        public string SerializedDisplayPriority { get; set; }

        [DataMember(Name = "category")]
        public string Category { get; set; }

        [DataMember(Name = "expiration_date")]
        public string ExpirationDate { get; set; }

        /// <summary>
        /// Returns true when ExpirationDate is null or unparseable, so an ipm without a usable date
        /// counts as expired; otherwise the date is compared against the current time in UTC.
        /// </summary>
        public bool IsExpired()
        {
            DateTime expirationDate;
            if (!TryGetExpirationDateAsUtc(out expirationDate))
            {
                return true;
            }

            // Both sides are UTC, so the result does not depend on the machine's time zone.
            return expirationDate < DateTime.UtcNow;
        }

        /// <summary>
        /// DateTime.TryParse uses the current culture, so one string can parse differently under
        /// other regional settings; a parsed value of unspecified kind is treated as local time by
        /// ToUniversalTime.
        /// </summary>
        private bool TryGetExpirationDateAsUtc(out DateTime expirationDate)
        {
            var expirationDateAsString = ExpirationDate;
            if (DateTime.TryParse(expirationDateAsString, out var expirationDateAsDateTime))
            {
                expirationDate = expirationDateAsDateTime.ToUniversalTime();
                return true;
            }

            // The out value must be assigned, but IsExpired returns before reading it whenever
            // this method returns false.
            expirationDate = DateTime.MinValue;
            return false;
        }
    }
}
