/*
 * Runs the licensing steps in order and reports only through events. ProgressChanged fires at 0,
 * 30, 70 and 100, and Finished fires once at the end. Any exception, whether from the backend, the
 * elevated write or the app's apply step, skips the remaining steps and becomes the Finished
 * error.
 */
using System;
using Dalrotia.Connect.Installer.Deployment.App;
using Dalrotia.Connect.Installer.REST;

namespace Dalrotia.Connect.Installer.Deployment.Licensing
{
    /// <summary>
    /// Licenses an installed app: gets the app's OAuth token from the backend for the signed-in
    /// account, writes it as the app's account.json with administrator rights, then starts the
    /// app's own apply step. Without a token from the backend nothing is licensed.
    /// </summary>
    public class TokenBasedLicenseApplier : ILicenseApplier
    {
        private readonly AppPrototype appPrototype;
        private readonly BackendApi backendApi;
        private readonly IElevatedAccountInfoWriter accountInfoWriter;
        private readonly IAccountInfoApplier accountInfoApplier;

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public event EventHandler<ApplyLicenseFinishedEventArgs> Finished;

        public TokenBasedLicenseApplier(AppPrototype appPrototype, BackendApi backendApi,
            IElevatedAccountInfoWriter accountInfoWriter, IAccountInfoApplier accountInfoApplier)
        {
            this.appPrototype = appPrototype;
            this.backendApi = backendApi;
            this.accountInfoWriter = accountInfoWriter;
            this.accountInfoApplier = accountInfoApplier;
        }

        /// <summary>
        /// Because the method is async void, it returns to the caller at the first await. The
        /// caller must subscribe to Finished before calling and learns the outcome only from that
        /// event, since exceptions never reach the caller.
        /// </summary>
        public async void Apply()
        {
            ErrorInfo error = null;
            try
            {
                ProgressChanged?.Invoke(this, new ProgressEventArgs(0));
                var token = await backendApi.GetTokenForAppAsync(appPrototype);
                // A missing or empty access token is treated as a failure and takes the same path
                // as a thrown error.
                if (string.IsNullOrEmpty(token?.AccessToken))
                    throw new Exception("The backend returned no token for " + appPrototype);

                ProgressChanged?.Invoke(this, new ProgressEventArgs(30));
                await accountInfoWriter.WriteAsync(new AccountInfoModel
                {
                    OauthData = new AccountInfoModel.OAuth
                    {
                        AccessToken = token.AccessToken,
                        RefreshToken = token.RefreshToken,
                        ExpiresIn = token.ExpiresIn,
                        LocalUser = Environment.UserName
                    }
                });

                ProgressChanged?.Invoke(this, new ProgressEventArgs(70));
                // Runs only after the account file has been written, because the await above must
                // complete first.
                accountInfoApplier.Apply();
                ProgressChanged?.Invoke(this, new ProgressEventArgs(100));
            }
            catch (Exception e)
            {
                Logger.Instance.Error($"Apply license for {appPrototype} failed: {e.Message}");
                error = new ErrorInfo { Message = e.Message };
            }

            // Fires after both success and failure. Its error is null only when every step ran.
            Finished?.Invoke(this, new ApplyLicenseFinishedEventArgs(error));
        }
    }
}
