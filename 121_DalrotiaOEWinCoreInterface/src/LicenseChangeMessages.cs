/*
 * Declares the three license-change message names and a lazily built list mapping each one to its
 * payload type. The request carries LicenseChangeMessage, success is a plain Message, and the
 * error carries LicenseChangeErrorMessage.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Interface
{
    public class LicenseChangeMessages
    {
        public const string ServiceLicenseChange = "SVC.LICENSE.CHANGE";
        public const string ServiceLicenseChangeSuccess = "SVC.LICENSE.CHANGE.SUCCESS";
        public const string ServiceLicenseChangeError = "SVC.LICENSE.CHANGE.ERROR";

        private static List<MessageDescriptor> messageDescriptors;
        public static List<MessageDescriptor> MessageDescriptors
        {
            get
            {
                // The list is created once, on the first read, and the same instance is returned
                // afterwards, so every caller shares it.
                if (messageDescriptors == null)
                {
                    InitializeMessageDescriptors();
                }

                return messageDescriptors;
            }
        }

        private static void InitializeMessageDescriptors()
        {
            messageDescriptors = new List<MessageDescriptor>
            {
                new MessageDescriptor(ServiceLicenseChange, typeof(Message<LicenseChangeMessage>)),
                new MessageDescriptor(ServiceLicenseChangeSuccess, typeof(Message)),
                new MessageDescriptor(ServiceLicenseChangeError, typeof(Message<LicenseChangeErrorMessage>))
            };
        }
    }
}
