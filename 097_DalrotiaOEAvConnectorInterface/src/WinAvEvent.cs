/*
 * Holds one antivirus event as read through its data-contract names, keeping the date as text and
 * deriving parsed forms on each read. DateTime parses Date against DateTimeFormat as UTC, and
 * DateAsUnixTimeStamp builds on that, so both throw when Date is null or does not match the
 * format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Dalrotia.OE.AvConnector.Interface
{
    [DataContract]
    public class WinAvEvent
    {
        /// <summary>
        ///  Date format; used only for date conversion.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// Date in string format; the ToString function will convert it to DateTime format.
        /// </summary>
        [DataMember(Name = "date")]
        public string Date { get; set; }

        /// <summary>
        /// DateTime variable used for event sorting.
        /// </summary>
        public DateTime DateTime
        {
            // AssumeUniversal without AdjustToUniversal reads the text as UTC but returns the
            // value in local time with Kind Local. The next property converts it back to UTC
            // before it subtracts the epoch.
            get { return DateTime.ParseExact(Date, DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal); }
        }

        /// <summary>The event's date as Unix time (seconds).</summary>
        public long DateAsUnixTimeStamp
        {
            // For example, "1970-01-02T00:00:00" is one day past the epoch and gives 86400; the
            // cast drops any fractional seconds.
            get { return (long)(DateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }
        }

        [DataMember(Name = "event_id")]
        public long EventId { get; set; }

        [DataMember(Name = "language")]
        public string Language { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "message_id")]
        public int MessageId { get; set; }

        [DataMember(Name = "module")]
        public string Module { get; set; }

        [DataMember(Name = "module_id")]
        public int ModuleId { get; set; }

        [DataMember(Name = "parameters")]
        public List<string> Parameters { get; set; }

        [DataMember(Name = "service_name")]
        public string ServiceName { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "title_id")]
        public int TitleId { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "type_id")]
        public int TypeId { get; set; }
    }
}
