/*
 * Names the external service request messages as string constants. Descriptors pair the
 * open-web-resource and progress names with the Message types that carry their payloads. The
 * success and error names have constants but no descriptor. Each descriptor property builds a new
 * instance on every read.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public class ServiceRequestMessages
    {
        public const string OpenWebResource = "SVC.EXTERNAL.OPENWEBRESOURCE";
        /// <summary>
        /// The success and error names extend the request name with a suffix.
        /// </summary>
        public const string OpenWebResourceSuccess = "SVC.EXTERNAL.OPENWEBRESOURCE.SUCCESS";
        public const string OpenWebResourceError = "SVC.EXTERNAL.OPENWEBRESOURCE.ERROR";

        public const string ExternalProgress = "SVC.EXTERNAL.PROGRESS";

        public static MessageDescriptor OpenWebResourceDescriptor
        {
            get { return new MessageDescriptor(ServiceRequestMessages.OpenWebResource, typeof(Message<OpenWebResourcePayload>)); }
        }

        public static MessageDescriptor ExternalProgressDescriptor
        {
            get { return new MessageDescriptor(ServiceRequestMessages.ExternalProgress, typeof(Message<ExternalProgressData>)); }
        }
    }
}
