/*
 * Serializable responses built on DefaultResponse. They carry update check and install results, an
 * update file name, a boolean result, startup guard changes, and license activation and error
 * details.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using System;
    using System.Collections.Generic;
    using Infrastructure.Communication.Interface;

    #endregion

    [Serializable]
    public class ProductUpdateCheckResponse : DefaultResponse
    {
        public ProductUpdateCheckResult Result { get; set; }
    }

    [Serializable]
    public class ProductUpdateResponse : DefaultResponse
    {
        public ProductUpdateResult Result { get; set; }
    }

    [Serializable]
    public class ProductUpdateFilenameResponse : DefaultResponse
    {
        public string Filename { get; set; }
    }

    [Serializable]
    public class BoolResponse : DefaultResponse
    {
        /// <summary>
        /// Sets Result to False, the same value BoolResult gets by default, so an unset response
        /// reads as false.
        /// </summary>
        public BoolResponse()
        {
            Result = BoolResult.False;
        }

        /// <summary>
        /// Maps a bool onto BoolResult, e.g. true becomes BoolResult.True and false becomes
        /// BoolResult.False.
        /// </summary>
        public BoolResponse(bool value)
        {
            Result = value ? BoolResult.True : BoolResult.False;
        }

        public BoolResult Result { get; set; }
    }

    [Serializable]
    public class StartupGuardGetChangesResponse : DefaultResponse
    {
        /// <summary>
        /// Starts with an empty Items list and an Ok response, so a reply with no changes needs no
        /// further setup.
        /// </summary>
        public StartupGuardGetChangesResponse()
        {
            Items = new List<StartupGuardItem>();
            Response = EResponse.Ok;
        }

        public List<StartupGuardItem> Items { get; set; }
    }

    [Serializable]
    public class LicenseActivateResponse : DefaultResponse
    {
        public int ReturnValue { get; set; }
        public string LastError { get; set; }
        public string LastReferer { get; set; }
    }

    [Serializable]
    public class GetActivationErrorDetailsResponse : DefaultResponse
    {
        public string Error { get; set; }
        public string Referer { get; set; }
    }
}
