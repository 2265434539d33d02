/*
 * Update message ids; the deny descriptor maps DenyUpdate to Message<DenyUpdatePayload> and is
 * built anew on every read.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public static class UpdaterMessages
    {
        public const string PendingUpdate = "UPDATER.PENDING_UPDATE";
        public const string DenyUpdate = "UPDATER.DENY_UPDATE";

        public static MessageDescriptor DenyUpdateMessageDescriptor => new MessageDescriptor(DenyUpdate, typeof(Message<DenyUpdatePayload>));
    }
}
