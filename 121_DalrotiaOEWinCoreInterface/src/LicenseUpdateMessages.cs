using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Contains the message types for theto license update mechanism
    /// </summary>
    public class LicenseUpdateMessages
    {            
        /// <summary>
        /// Singals the service to update all licenses
        /// </summary>
        public const string ServiceLicenseUpdate = "SVC.LICENSE.UPDATE";

        /// <summary>
        /// Singals that the license update on service side was successfull
        /// </summary>
        public const string ServiceLicenseUpdateSuccess = "SVC.LICENSE.UPDATE.SUCCESS";

        /// <summary>
        /// Signals that the license update on the serivice side failed
        /// </summary>
        public const string ServiceLicenseUpdateError = "SVC.LICENSE.UPDATE.ERROR";

        /// <summary>
        /// Filled lazily on first read of MessageDescriptors.
        /// </summary>
        private static List<MessageDescriptor> messageDescriptors;

        /// <summary>
        /// Lists the messages that are being exchanged while the license update
        /// </summary>
        public static List<MessageDescriptor> MessageDescriptors
        {
            get
            {
                // The null check and the build are not locked, so two threads reading at once may
                // each build a list and one may replace the other.
                if (messageDescriptors == null)
                {
                    InitializeMessageDescriptors();
                }

                return messageDescriptors;
            }
        }

        private static void InitializeMessageDescriptors()
        {
            // Each license message name is paired with its payload type; adding a message needs
            // both a constant and an entry here.
            messageDescriptors = new List<MessageDescriptor>() 
            {
                new MessageDescriptor(ServiceLicenseUpdate, typeof(Message<LicenseUpdateMessage>)),   
                new MessageDescriptor(ServiceLicenseUpdateSuccess, typeof(Message<LicenseUpdateSuccessMessage>)),
                new MessageDescriptor(ServiceLicenseUpdateError, typeof(Message<LicenseUpdateErrorMessage>))
            };
        }
    }
}
