namespace Dalrotia.OE.WinCore.Interface
{
    #region Uses

    #endregion

    /// <summary>
    /// Identifies if the operation can be performed with User or Admin  
    /// level privilege
    /// </summary>
    public enum MessageAcl
    {
        /// <summary>
        /// Allow user and admins to query
        /// </summary>
        User = 0x0001,
        /// <summary>
        /// only proper admin can query
        /// </summary>
        Admin = 0x0002,
        ALL_USERS = User | Admin,
        // Members the code uses that the enum lacked.
        BackendOnly, CheckDisabled, Disabled, Msi, UserOnly,
        // Members the service host (061) uses that the enum lacked.
        ServiceToClientToCloud, ChannelInAuthenticated, AdminApp, ACL_SYSTEM_ONLY
    }

    /// <summary>
    /// Each Component who wants to communicate with ConnectApp have to implement
    /// this interface
    /// </summary>
    public interface IMessageHandler
    {
        /// <summary>
        /// messageAcl is the privilege level, User or Admin, under which this particular command is
        /// to be handled.
        /// </summary>
        void HandleMessage(string command, string message, Session session, MessageAcl messageAcl);
    }
}
