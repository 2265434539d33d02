namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using Infrastructure.Communication.Interface;

    #endregion

    /// <summary>
    /// Operations shared by the boot optimizer's pipe interface and its other consumers.
    /// </summary>
    public interface IBootOptimizerServiceBase
    {
        #region Methods.

        DefaultResponse Disconnect();

        //  Triggers collecting information about the items in the background. The information are necessary for the optimization process.
        DefaultResponse Analyze(BootOptimizerStartAnalyzeArgs args);

        /// <summary>
        /// Analyze gathers the item information that optimization needs, so it runs before this
        /// call.
        /// </summary>
        DefaultResponse Optimize(BootOptimizerOptimizeArgs args);

        // Stop the Bootopimization process gracefully. 
        DefaultResponse Stop();

        // Moves to delayed autostart all the remaing skipped items in UI.
        DefaultResponse StartAutorunDelayed(BootOptimizerStartDelayArgs args);

        // Moves to delayed autostart all the remaining skipped services/drivers.
        DefaultResponse StartServicesDelayed();

        #endregion

        /// <summary>
        /// Returns earlier optimization results chosen by the arguments.
        /// </summary>
        BootOptimizerHistoryResponse GetBootHistory(BootOptimizerGetHistoryArgs args);

        // Move skipped items from old db to history + starts the guard. Necessaryfor the first Optimize after installation.
        DefaultResponse Migrate(BootOptimizerMigrateArgs args);

        // Delete items from AutorunHistoryDB that are not marked as going to next boot
        DefaultResponse DeleteItemsFromDb(BootOptimizerDeleteArgs args);
    }
}
