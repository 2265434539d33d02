namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Called to bring the optimization history back in step with the entries actually on the
    /// system.
    /// </summary>
    public interface ICleanOptimizedStartupEntries
    {
        #region Methods.

        //  Checks the clean optimized entries and updates the history properly 
        //  * if there was a user intervention 
        // * if one of autorun entry moved location 
        void GuardOptimizedEntries();

        #endregion
    }
}
