namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using Infrastructure.Communication.Interface;

    #endregion

    // This interface encapsulates all the functionality exported from the pipe for PowerMode.
    // The underlying implementation is contained within the host. 
    // This interface shall not be visible for the UI.
    public interface IPowerModeServiceCommunication : IPowerModeServiceBase
    {
        #region Methods.

        /// <summary>
        /// Polling calls that report the power scheme list and current mode after a request made
        /// through the base interface.
        /// </summary>
        PowerSchemesListResponse GetQuerySchemesStatus();

        CurrentModeResponse GetQueryCurrentModeStatus();

        #endregion
    }
}
