namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using Infrastructure.Communication.Interface;

    #endregion


    // This interface encapsulates all the functionality exported from the pipe for Startup Guard.
    // The underlying implementation is contained within the host. 
    // This interface shall not be visible for the UI.
    public interface IStartupGuardService
    {
        #region Methods.

        DefaultResponse Disconnect();

        /// <summary>
        /// Takes a snapshot of startup entries for the session, which GetChanges later compares
        /// against.
        /// </summary>
        DefaultResponse RememberCurrentState(StartupGuardRememberCurrentStateArgs args);

        StartupGuardGetChangesResponse GetChanges(StartupGuardGetChangesArgs args);

        #endregion
    }
}
