/*
 * Holds one in-app message as a data contract whose serialized members are strings, an int or a
 * string dictionary. Display type, position, priority and category are each stored as snake-case
 * text under a DataMember name. Beside each one sits an unserialized enum property that parses the
 * text on every read and rewrites it on every write. The expiration date works the same way,
 * converting to DateTime only when read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.UiCore
{
    [DataContract(Name = "ipms")]
    public class Ipm
    {
        [DataMember(Name = "hardware_id")]
        public string HardwareId { get; set; }
        [DataMember(Name = "display_type")]
        public string SerializedDisplayType { get; set; }
        [DataMember(Name = "display_position")]
        public string SerializedPosition { get; set; }

        [DataMember(Name = "display_priority")]
        public string SerializedDisplayPriority { get; set; }

        public enum DisplayType
        {
            Html,
            Balloontip,
        }
        /// <summary>
        /// This property is not a DataMember, so only SerializedDisplayType is serialized; setting
        /// Type replaces that string, and reading it parses whatever text was last set or
        /// deserialized.
        /// </summary>
        public DisplayType Type
        {
            get => EnumUtils<DisplayType>.ParseFromSnakeCase(SerializedDisplayType);
            set => SerializedDisplayType = value.ToString().CamelCaseToSnakeCase();
        }
        public enum DisplayPosition
        {
            NotificationArea,
            Center,
        }
        public DisplayPosition Position
        {
            get => EnumUtils<DisplayPosition>.ParseFromSnakeCase(SerializedPosition);
            set => SerializedPosition = value.ToString().CamelCaseToSnakeCase();
        }
        [DataMember(Name = "display_duration")]
        public int Duration { get; set; }
        [DataMember(Name = "template_uri")]
        public string TemplateUri { get; set; }
        [DataMember(Name = "tracking_id")]
        public string TrackingId { get; set; }
        [DataMember(Name = "template_parameters")]
        public Dictionary<string, string> TemplateParameters { get; set; }

        public enum DisplayPriority
        {
            Max,
            High,
            Default,
            Low,
            Min
        }
        /// <summary>
        /// Member order does not affect serialization, because the priority is stored as its
        /// converted name rather than its number.
        /// </summary>
        public DisplayPriority Priority
        {
            get => EnumUtils<DisplayPriority>.ParseFromSnakeCase(SerializedDisplayPriority);
            set => SerializedDisplayPriority = value.ToString().CamelCaseToSnakeCase();
        }
        public enum DisplayCategory
        {
            AmeMessage,
        }
        [DataMember(Name = "category")]
        public string SerializedDisplayCategory { get; set; }

        public DisplayCategory Category
        {
            get => EnumUtils<DisplayCategory>.ParseFromSnakeCase(SerializedDisplayCategory);
            set => SerializedDisplayCategory = value.ToString().CamelCaseToSnakeCase();
        }
        [DataMember(Name = "expiration_date")]
        public string SerializedExpirationDate { get; set; }

        /// <summary>
        /// Reads require exactly the pattern yyyy-MM-ddTHH:mm:ss followed by a literal Z, and
        /// ParseExact throws on any other shape; with AssumeUniversal and no AdjustToUniversal, the
        /// parsed value is converted to local time.
        /// </summary>
        public DateTime ExpirationDate
        {
            get => DateTime.ParseExact(SerializedExpirationDate, "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'",
                CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            set => SerializedExpirationDate = value.ToIso8601WithUtcTimeZone();
        }
    }

}
