/*
 * Data contract for a message box request sent between processes: title, text, buttons, default
 * button, icon and an id. Button values use the low hex digit, icons use 0x10 to 0x40 and default
 * buttons use 0x100 and 0x200, so the three enums do not overlap.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class MessageBoxMessage
    {
        public enum MessageBoxButtons
        {
            Ok = 0x00000000,
            OkCancel = 0x00000001,
            AbortRetryIgnore = 0x00000002,
            YesNoCancel = 0x00000003,
            YesNo = 0x00000004,
            RetryCancel = 0x00000005
        };

        /// <summary>
        /// None is 0, the enum's default value, so a reply that never had a choice assigned reads
        /// as None.
        /// </summary>
        public enum DialogResult
        {
            None = 0,
            Ok = 1,
            Cancel = 2,
            Abort = 3,
            Retry = 4,
            Ignore = 5,
            Yes = 6,
            No = 7,
        }

        public enum MessageBoxIcon 
        { 
            /// <summary>
            /// Error, Hand and Stop share one value, as do Exclamation and Warning, and Information
            /// and Asterisk. A received value therefore cannot tell which alias the sender named.
            /// </summary>
            None                = 0x00000000,
            Error               = 0x00000010,
            Hand                = 0x00000010,
            Stop                = 0x00000010,
            Question            = 0x00000020,
            Exclamation         = 0x00000030,
            Warning             = 0x00000030,
            Information         = 0x00000040,
            Asterisk            = 0x00000040
        }

        public enum MessageBoxDefaultButton
        {
            Button1 = 0x00000000,
            Button2 = 0x00000100,
            Button3 = 0x00000200
        }

        [DataMember]
        public string MessageTitle { get; set; }

        [DataMember]
        public string MessageText { get; set; }

        [DataMember]
        public MessageBoxButtons Buttons { get; set; }
        
        [DataMember]
        public MessageBoxDefaultButton DefaultButton { get; set; }

        [DataMember]
        public MessageBoxIcon Icon { get; set; }

        /// <summary>
        /// A MessageBoxResultMessage echoes this id, which is how a reply is matched to the request
        /// that opened the box.
        /// </summary>
        [DataMember]
        public int MessageId { get; set; }
    }
}
