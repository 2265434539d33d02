using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    ///  Payload of product registration web page
    /// </summary>
    [DataContract]
    public class ShowRegistrationPageCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShowRegistrationPageCommand"/> class.
        /// </summary>
        /// <param name="uID">UI showing registration page might send generated uID.
        /// As it can be used to find progress of activation and action
        /// that needs to be performed after product activation</param>
        /// <param name="subtitle">Text that should be shown on web page as a subtitle of current activation process</param>
        public ShowRegistrationPageCommand(string uID, string subtitle)
        {
            // Both values are stored as given; null or empty is not rejected, so consumers must
            // handle a missing uID or subtitle.
            UniqueId = uID;
            Subtitle = subtitle;
        }

        /// <summary>
        /// Gets or sets the uID
        /// </summary>
        /// <value>
        /// The unique id.
        /// </value>
        [DataMember(Name = "uID")]
        public string UniqueId { get; set; }

        /// <summary>
        /// Gets or sets the subtitle
        /// </summary>
        /// <value>
        /// The subtitle.
        /// </value>
        [DataMember(Name = "subtitle")]
        public string Subtitle { get; set; }
    }

    /// <summary>
    /// Messages about showing the registration page and the outcome of the registration,
    /// i.e. ShowRegistrationPageMessage.RegistrationSuccessful
    /// </summary>
    public static class ShowRegistrationPageMessage
    {
        /// <summary>
        /// Show registration page command to tray agent
        /// </summary>
        public const string ShowRegistrationPage = "DEV.SHOW_REGISTRATION_PAGE";

        /// <summary>
        /// Registration process finished successfully
        /// </summary>
        public const string RegistrationSuccessful = "DEV.REGISTRATION.SUCCESSFUL";

        /// <summary>
        /// Registration process finished with failed status
        /// </summary>
        public const string RegistrationFailed = "DEV.REGISTRATION.FAILED";

        /// <summary>
        /// Filled lazily on first read of MessageDescriptors and then reused, so every caller
        /// shares one list.
        /// </summary>
        private static List<MessageDescriptor> messageDescriptors;

        /// <summary>
        /// Gets the message descriptors.
        /// </summary>
        /// <value>
        /// The message descriptors.
        /// </value>
        public static List<MessageDescriptor> MessageDescriptors
        {
            get
            {
                // The null check and assignment are not locked; two threads reading at the same
                // moment may each build a list, and the last assignment wins.
                if (messageDescriptors == null)
                {
                    // All three messages, the show command and both outcomes, carry a
                    // ShowRegistrationPageCommand, so a result message can return the uID that
                    // started it.
                    messageDescriptors = new List<MessageDescriptor>() {
                        new MessageDescriptor(ShowRegistrationPage, typeof(Message<ShowRegistrationPageCommand>)),
                        new MessageDescriptor(RegistrationSuccessful, typeof(Message<ShowRegistrationPageCommand>)),
                        new MessageDescriptor(RegistrationFailed, typeof(Message<ShowRegistrationPageCommand>)),
                    };
                }
                // The shared list itself is returned, so an Add or Remove by a caller changes the
                // descriptors seen by everyone afterwards.
                return messageDescriptors;
            }
        }
    }
}
