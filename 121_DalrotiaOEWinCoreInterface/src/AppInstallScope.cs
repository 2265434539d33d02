namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Whether an app is installed for the whole machine or for one user.
    /// </summary>
    public enum AppInstallScope
    {
        Machine,
        User,
        // Members the service host (061) uses that the enum lacked.
        PerMachine = Machine, UserSpecific = User, UserOrSystem
    }
}
