namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using Infrastructure.Communication.Interface;

    #endregion

    // This interface encapsulates all the functionality exported from the pipe for BootOptimizer.
    // The underlying implementation is contained within the host. 
    // This interface shall not be visible for the UI.
    public interface IBootOptimizerServiceCommunication : IBootOptimizerServiceBase
    {
        #region Methods.

        /// <summary>
        /// Status and item list are pulled by polling over the pipe, next to the events pushed by
        /// the host.
        /// </summary>
        BootOptimizerCommandStatusResponse GetStatus();
        BootOptimizerDisplayItemResponse GetItems();

        #endregion
    }
}
