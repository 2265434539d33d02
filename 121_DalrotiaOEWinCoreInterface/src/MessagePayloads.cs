// Message payloads the message descriptors of this assembly name (first commit lacks them).
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>Status entry that says "unchanged since the given checksum".</summary>
    public struct NoChangeServiceStatus : IServiceStatus
    {
        /// <summary>
        /// Calling this() first zero-initialises the struct. A struct constructor must fully assign
        /// the struct before using it, and the CheckSum setter below writes to the auto-property's
        /// hidden backing field.
        /// </summary>
        public NoChangeServiceStatus(string checkSum)
            : this()
        {
            CheckSum = checkSum;
        }

        /// <summary>
        /// This is the only data the status carries. Callers must compare it with their own
        /// checksum themselves.
        /// </summary>
        public string CheckSum { get; set; }

        public JsonObject GetStatus()
        {
            // Always returns null, so any code that reads GetStatus from an IServiceStatus must
            // allow for a null JsonObject when the status is this type.
            return null;
        }

        public override string ToString()
        {
            // The text is fixed and does not include CheckSum. Two statuses with different
            // checksums print the same.
            return "NOCHANGE";
        }
    }

    /// <summary>
    /// With DataContract, only DataMember properties are serialized, under the camelCase names
    /// given, such as pictureUrl.
    /// </summary>
    [DataContract]
    public class UpdateAdministratorAvatarInfoCommand
    {
        public UpdateAdministratorAvatarInfoCommand(string pictureUrl)
        {
            PictureUrl = pictureUrl;
        }

        [DataMember(Name = "pictureUrl")]
        public string PictureUrl { get; set; }
    }

    [DataContract]
    public class UpdateProfileInfoCommand
    {
        /// <summary>
        /// Stores the reference it is given, so the command and the caller share one
        /// ProfileInfoData instance.
        /// </summary>
        public UpdateProfileInfoCommand(ProfileInfoData profileInfo)
        {
            ProfileInfo = profileInfo;
        }

        [DataMember(Name = "profile")]
        public ProfileInfoData ProfileInfo { get; set; }
    }

    [DataContract]
    public partial class ProfileInfoData
    {
        /// <summary>
        /// The parameterless constructor leaves every property null; ConfirmationDialog is also
        /// null.
        /// </summary>
        public ProfileInfoData()
        {
        }

        /// <summary>
        /// Copies only the four contact fields. When other is null, the ?. operators leave all four
        /// null instead of throwing. Id and ConfirmationDialog, which are declared in the later
        /// partial part of this class, are not copied and stay at their defaults.
        /// </summary>
        public ProfileInfoData(ProfileInfoData other)
        {
            PictureUrl = other?.PictureUrl;
            FirstName = other?.FirstName;
            LastName = other?.LastName;
            Email = other?.Email;
        }

        [DataMember(Name = "pictureUrl")]
        public string PictureUrl { get; set; }

        [DataMember(Name = "firstName")]
        public string FirstName { get; set; }

        [DataMember(Name = "lastName")]
        public string LastName { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }
    }

    [DataContract]
    public class ProfileEvUpdateCommand
    {
        /// <summary>
        /// Serialized under the short key "ev". It stays null when the message omits it.
        /// </summary>
        [DataMember(Name = "ev")]
        public Dictionary<string, string> Values { get; set; }
    }

    [DataContract]
    public class OpenWebResourcePayload
    {
        /// <summary>
        /// All five properties are plain strings, and none is set by a constructor. Any property
        /// the message omits stays null.
        /// </summary>
        [DataMember(Name = "target")]
        public string Target { get; set; }

        [DataMember(Name = "section")]
        public string Section { get; set; }

        [DataMember(Name = "serviceId")]
        public string ServiceId { get; set; }

        [DataMember(Name = "windowId")]
        public string WindowId { get; set; }

        [DataMember(Name = "token")]
        public string Token { get; set; }
    }

    [DataContract]
    public class NotifUpdateCommand
    {
        [DataMember(Name = "version")]
        public string Version { get; set; }

        [DataMember(Name = "downloadLink")]
        public string DownloadLink { get; set; }
    }

    [DataContract]
    public partial class LicenseUpdateMessage
    {
        /// <summary>
        /// This is a partial class. Parameters is declared in another part of it, and all members
        /// are serialized together.
        /// </summary>
        [DataMember(Name = "serviceIdentifier")]
        public string ServiceIdentifier { get; set; }

        [DataMember(Name = "license")]
        public string License { get; set; }

        [DataMember(Name = "executable")]
        public string Executable { get; set; }

        [DataMember(Name = "minimumVersion")]
        public string MinimumVersion { get; set; }

        /// <summary>
        /// Each entry pairs an exit code, held as a string, with a ReturnCodeActionEnum value.
        /// </summary>
        [DataMember(Name = "returnCodes")]
        public List<ReturnCodeAction> ReturnCodeActions { get; set; }
    }

    [DataContract]
    public class LicenseUpdateSuccessMessage
    {
        /// <summary>
        /// The success and error answers both carry the same serviceIdentifier key as
        /// LicenseUpdateMessage, so an answer names the service it reports on.
        /// </summary>
        public LicenseUpdateSuccessMessage(string serviceIdentifier)
        {
            ServiceIdentifier = serviceIdentifier;
        }

        [DataMember(Name = "serviceIdentifier")]
        public string ServiceIdentifier { get; set; }
    }

    [DataContract]
    public class LicenseUpdateErrorMessage
    {
        public LicenseUpdateErrorMessage(string serviceIdentifier, string errorCode)
        {
            ServiceIdentifier = serviceIdentifier;
            // ErrorCode is a string, not a number, so any code format passes through unchanged.
            ErrorCode = errorCode;
        }

        [DataMember(Name = "serviceIdentifier")]
        public string ServiceIdentifier { get; set; }

        [DataMember(Name = "errorCode")]
        public string ErrorCode { get; set; }
    }

    [DataContract]
    public class ExternalProgressData
    {
        [DataMember(Name = "state")]
        public string State { get; set; }

        /// <summary>
        /// A plain int. Nothing here limits it to 0–100.
        /// </summary>
        [DataMember(Name = "progress")]
        public int Progress { get; set; }
    }

    [DataContract]
    public class ExecuteInUserContextSuccessCommand
    {
        public ExecuteInUserContextSuccessCommand(int processId)
        {
            // Holds only the id of the process that was started.
            ProcessId = processId;
        }

        [DataMember(Name = "processId")]
        public int ProcessId { get; set; }
    }

    [DataContract]
    public class CancelDownloadMessage
    {
        /// <summary>
        /// Serialized under "service", not "serviceIdentifier" as in the licence messages.
        /// </summary>
        [DataMember(Name = "service")]
        public string Service { get; set; }
    }
}

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>The status of an installed desktop application: its general part is sent as "about".</summary>
    [DataContract]
    public class DesktopApplicationStatusData<T> where T : class
    {
        /// <summary>
        /// T must be a reference type, and whatever is passed is serialized under the key "about",
        /// for example a DesktopApplicationGeneralStatusData carrying the version.
        /// </summary>
        public DesktopApplicationStatusData(T generalStatus)
        {
            GeneralStatus = generalStatus;
        }

        [DataMember(Name = "about")]
        public T GeneralStatus { get; set; }
    }

    [DataContract]
    public class DesktopApplicationGeneralStatusData
    {
        public DesktopApplicationGeneralStatusData(string version)
        {
            Version = version;
        }

        [DataMember(Name = "version")]
        public string Version { get; set; }
    }

    /// <summary>An "installedApp" install check: the application whose display name matches is the product.</summary>
    [DataContract]
    public class InstalledAppRuleSet
    {
        /// <summary>
        /// DisplayName is the only rule field. A rule that omits it leaves it null.
        /// </summary>
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }
    }
}

namespace Dalrotia.OE.WinCore.Interface
{
    using System;

    /// <summary>One browser with the product's extension in it, as the extension connectors report it.</summary>
    [DataContract]
    public class ExtensionData
    {
        /// <summary>
        /// This type comes from another namespace and is serialized as part of each entry.
        /// </summary>
        [DataMember(Name = "browser")]
        public Dalrotia.Acp.Resources.ConnectServices.Browser Browser { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }

        [DataMember(Name = "randomSerialNumber")]
        public string RandomSerialNumber { get; set; }
    }

    [DataContract]
    public class ExtensionDataList
    {
        public ExtensionDataList(List<ExtensionData> browsers)
        {
            // Keeps the caller's list reference, null included. Later changes to that list show up
            // in this object.
            Browsers = browsers;
        }

        [DataMember(Name = "browsers")]
        public List<ExtensionData> Browsers { get; set; }
    }

    public class ServiceNameChangedEventArgs : EventArgs
    {
        public ServiceNameChangedEventArgs(string serviceName)
        {
            ServiceName = serviceName;
        }

        /// <summary>
        /// The private setter fixes the name at construction, so handlers cannot change it.
        /// </summary>
        public string ServiceName { get; private set; }
    }
}

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>How a product is opened from the launcher; Type is an OpenActionType name ("Uri", "Embedded", "shellexecute"...).</summary>
    [DataContract]
    public partial class OpenActionData
    {
        /// <summary>
        /// Type is a string and not an enum, so it is matched by name. An unknown name still
        /// deserializes.
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "value")]
        public ValueData Value { get; set; }

        [DataMember(Name = "serviceIdentifier")]
        public string ServiceIdentifier { get; set; }

        [DataContract]
        public partial class ValueData
        {
            [DataMember(Name = "uri")]
            public string Uri { get; set; }

            [DataMember(Name = "path")]
            public string Path { get; set; }

            [DataMember(Name = "arguments")]
            public string Arguments { get; set; }

            [DataMember(Name = "serviceIdentifier")]
            public string ServiceIdentifier { get; set; }

            /// <summary>
            /// ExternalWindowId and ExternalWindowPosition are separate members. Nothing here ties
            /// them to ExternalWindow being true.
            /// </summary>
            [DataMember(Name = "externalWindow")]
            public bool ExternalWindow { get; set; }

            [DataMember(Name = "externalWindowId")]
            public string ExternalWindowId { get; set; }

            [DataMember(Name = "externalWindowPosition")]
            public WindowPosition ExternalWindowPosition { get; set; }
        }
    }
}
