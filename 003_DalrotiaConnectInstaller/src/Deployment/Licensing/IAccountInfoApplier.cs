namespace Dalrotia.Connect.Installer.Deployment.Licensing
{
    /// <summary>
    /// Writes account information to app.
    /// </summary>
    public interface IAccountInfoApplier
    {
        /// <summary>
        /// Synchronous and parameterless; the account data comes from the implementation.
        /// </summary>
        void Apply();
    }
}
