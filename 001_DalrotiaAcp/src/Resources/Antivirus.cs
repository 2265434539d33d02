/*
 * Defines the antivirus app's status sections and the JSON models read from them. AvAppStatus
 * stores its value as raw JSON through the inherited RawValue. SectionValue picks a model type by
 * section name from a fixed table and deserializes with ServiceStack.Text, and its setter
 * serializes any object back into RawValue. The model classes only map snake_case JSON keys to
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dalrotia.Acp.Common;
using ServiceStack.Text;

namespace Dalrotia.Acp.Resources.Antivirus
{
    /// <summary>
    /// One section of the antivirus status. SectionValue is the section's value read as the model
    /// of its section ("app_state", "modules", "last_scan", "about"); setting it writes the value.
    /// </summary>
    [DataContract]
    public class AvAppStatus : AppStatus
    {
        /// <summary>
        /// The dictionary uses the default comparer, so section names must match case exactly. For
        /// example, "App_State" finds no model and SectionValue returns null.
        /// </summary>
        private static readonly Dictionary<string, Type> SectionTypes = new Dictionary<string, Type>
        {
            { "app_state", typeof(AppStateModel) },
            { "modules", typeof(ModulesModel) },
            { "last_scan", typeof(LastScanSection) },
            { "about", typeof(AboutModel) }
        };

        public AvAppStatus()
        {
        }

        public AvAppStatus(string section)
        {
            Section = section;
        }

        [DataMember(Name = "source")]
        public string Source { get; set; }

        /// <summary>Null for a section without a model or without a value.</summary>
        public object SectionValue
        {
            get
            {
                Type type;
                if (string.IsNullOrEmpty(RawValue?.Data) || Section == null || !SectionTypes.TryGetValue(Section, out type))
                {
                    return null;
                }

                // The value is deserialized anew on every read, so changing the returned object
                // leaves RawValue unchanged. Assign SectionValue to store a change.
                return JsonSerializer.DeserializeFromString(RawValue.Data, type);
            }

            // The object is serialized with its runtime type, so a subclass's extra members are
            // written too. Nothing checks that the object's type fits Section.
            set { RawValue = value == null ? null : new JsonObjectWrapper(JsonSerializer.SerializeToString(value, value.GetType())); }
        }
    }

    [DataContract]
    public class AppStateModel
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "systray_state")]
        public string SystrayState { get; set; }

        [DataMember(Name = "action_id")]
        public int ActionId { get; set; }

        [DataMember(Name = "display_text")]
        public string DisplayText { get; set; }

        [DataMember(Name = "last_event_id")]
        public long LastEventId { get; set; }

        [DataMember(Name = "last_event_date")]
        public string LastEventDate { get; set; }
    }

    [DataContract]
    public class ModulesModel
    {
        [DataMember(Name = "guard")]
        public string Guard { get; set; }

        [DataMember(Name = "mailguard")]
        public string MailGuard { get; set; }

        [DataMember(Name = "webguard")]
        public string WebGuard { get; set; }

        [DataMember(Name = "firewall")]
        public string Firewall { get; set; }

        [DataMember(Name = "update")]
        public string Update { get; set; }

        [DataMember(Name = "license")]
        public string License { get; set; }
    }

    [DataContract]
    public class LastScanSection
    {
        /// <summary>
        /// The date is nullable, so a missing "date" key stays null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        [DataMember(Name = "date")]
        public DateTime? Date { get; set; }

        /// <summary>
        /// Result is null when the section's JSON has no "result" object.
        /// </summary>
        [DataMember(Name = "result")]
        public ScanResultModel Result { get; set; }
    }

    [DataContract]
    public class ScanResultModel
    {
        [DataMember(Name = "errors")]
        public int Errors { get; set; }

        [DataMember(Name = "files")]
        public int Files { get; set; }

        [DataMember(Name = "folders")]
        public int Folders { get; set; }

        [DataMember(Name = "malware")]
        public int Malware { get; set; }
    }

    [DataContract]
    public class AboutModel
    {
        [DataMember(Name = "version")]
        public string Version { get; set; }

        [DataMember(Name = "product_id")]
        public int ProductId { get; set; }

        [DataMember(Name = "license_type")]
        public string LicenseType { get; set; }

        [DataMember(Name = "license_serial")]
        public string LicenseSerial { get; set; }

        /// <summary>
        /// These dates are nullable, so a key missing from the "about" section stays null.
        /// </summary>
        [DataMember(Name = "license_expiration_date")]
        public DateTime? LicenseExpirationDate { get; set; }

        [DataMember(Name = "vdf_date")]
        public DateTime? VdfDate { get; set; }

        [DataMember(Name = "last_update")]
        public DateTime? LastUpdate { get; set; }

        [DataMember(Name = "install_dir")]
        public string InstallDir { get; set; }

        [DataMember(Name = "is_server_os")]
        public bool IsServerOs { get; set; }
    }
}
