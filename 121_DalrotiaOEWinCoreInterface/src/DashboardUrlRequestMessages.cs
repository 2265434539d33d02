/*
 * Declares the message names for requesting a dashboard URL, and a lazily built list mapping the
 * request to Message<ConnectWebParameters> and the success reply to Message<OpenDashboardResult>.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// The list of ACP Messages for DashboardUrlRequest
    /// </summary>
    public class DashboardUrlRequestMessages
    {
        public const string DashboardUrlRequest = "DASHBOARDURL.REQUEST";
        public const string DashboardUrlRequestSuccess = "DASHBOARDURL.REQUEST.SUCCESS";
        public const string DashboardUrlRequestError = "DASHBOARDURL.REQUEST.ERROR";

        private static List<MessageDescriptor> messageDescriptors;
        public static List<MessageDescriptor> MessageDescriptors
        {
            get
            {
                // Built on the first read and cached in the static field; later reads return the
                // same list instance, so any change to it is seen by all callers.
                if (messageDescriptors == null)
                {
                    messageDescriptors = new List<MessageDescriptor>
                    {
                        new MessageDescriptor(DashboardUrlRequest, typeof(Message<ConnectWebParameters>)),
                        new MessageDescriptor(DashboardUrlRequestSuccess, typeof(Message<OpenDashboardResult>))
                    };
                }
                return messageDescriptors;
            }
        }
    }
}
