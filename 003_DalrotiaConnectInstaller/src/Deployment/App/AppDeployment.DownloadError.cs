using System;
using System.Net;

namespace Dalrotia.Connect.Installer.Deployment.App
{
    public partial class AppDeployment
    {
        /// <summary>The download failure as tracked: its message, and the HTTP status code when the server answered.</summary>
        private static ErrorInfo GetDownloadErrorInfo(Exception error)
        {
            var webException = error as WebException ?? error?.InnerException as WebException;
            return new ErrorInfo
            {
                Message = error?.Message,
                Code = webException?.Response is HttpWebResponse response ? (int)response.StatusCode : 0
            };
        }
    }
}
