namespace Dalrotia.OE.Communicator.Interface {
    /// <summary>
    /// Describes the Access Control information of an Ipc message
    /// </summary>
    public enum MessageAcl {
        /// <summary>
        /// No member is zero, so a default value matches neither level.
        /// </summary>
        User = 0x01,
        Admin = 0x02
    }
}
