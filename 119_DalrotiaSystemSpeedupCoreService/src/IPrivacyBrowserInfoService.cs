namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region PrivacyBrowserInfo Service Interface.

    /// <summary>
    /// Browser information for privacy cleaning; GetBrowserInfo may still be processing, see
    /// PrivacyBrowserGetInfoStatus.
    /// </summary>
    public interface IPrivacyBrowserInfoService
    {
        #region Methods.

        // Get the browsers that have been selected from the fileshredder selection dialog.
        PrivacyBrowserGetResponse GetSelectedBrowsers();

        // Get the info for the specified browser.
        PrivacyBrowserGetInfoResponse GetBrowserInfo(PrivacyBrowserGetInfoArgs args);

        #endregion
    }

    #endregion
}
