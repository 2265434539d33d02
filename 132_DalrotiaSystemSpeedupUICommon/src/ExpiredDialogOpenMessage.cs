/*
 * Plain message object pairing an open flag with dialog content text.
 */
namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class ExpiredDialogOpenMessage
    {
        public bool Open;
        public string Content;
    }
}
