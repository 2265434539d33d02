namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Whether an app is installed for the whole machine or for one user.
    /// </summary>
    public enum AppInstallScope
    {
        Machine,
        User,
    }
}
