/*
 * Product update contract where Check answers with one of three ProductUpdateCheckResult values,
 * Install with Success or Failed, and StartPeriodicalCheck starts repeated checks.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using Infrastructure.Communication.Interface;

    #endregion

    public interface IProductUpdateService
    {
        #region Methods.

        DefaultResponse Disconnect();

        // Request core update info. 
        ProductUpdateCheckResponse Check();

        // Request core update or installation. 
        ProductUpdateResponse Install();

        DefaultResponse StartPeriodicalCheck();
        #endregion
    }
}
