/*
 * Declares the three message names for generating an anonymous dashboard login URL, and a lazily
 * built list pairing each name with the message type its payload is read as. The request carries
 * AnonymousDashboardLoginUrlData and the success reply carries AnonymousDashboardLoginResponse.
 * The error descriptor is given a null type.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Interface
{
    public class AnonymousDashboardLoginUrlMessages
    {
        public const string AuthLoginGenerateAnonymousDashboardLoginUrl = "AUTH.LOGIN.GENERATE_ADLU";
        public const string AuthLoginGenerateAnonymousDashboardLoginUrlSuccess = "AUTH.LOGIN.GENERATE_ADLU.SUCCESS";
        public const string AuthLoginGenerateAnonymousDashboardLoginUrlError = "AUTH.LOGIN.GENERATE_ADLU.ERROR";

        private static List<MessageDescriptor> messageDescriptors;
        public static List<MessageDescriptor> MessageDescriptors
        {
            get
            {
                // The list is built on the first access, and later reads return that same
                // instance, so every caller shares it.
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
                new MessageDescriptor(AuthLoginGenerateAnonymousDashboardLoginUrl, typeof(Message<AnonymousDashboardLoginUrlData>)),
                new MessageDescriptor(AuthLoginGenerateAnonymousDashboardLoginUrlSuccess, typeof(Message<AnonymousDashboardLoginResponse>)),
                new MessageDescriptor(AuthLoginGenerateAnonymousDashboardLoginUrlError, null)
            };
        }
    }
}
