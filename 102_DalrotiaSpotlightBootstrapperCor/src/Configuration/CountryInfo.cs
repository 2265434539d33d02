/*
 * Asks the backend's v2/ping resource whether this machine may proceed and which country it is in,
 * then exposes both as VerificationResult and Region. Both properties read the same LazyInit
 * wrapper around FetchCountryData. That method first tries to install a bundled root certificate,
 * then calls the ping URL through the retry policy. A 451 status carrying error code 929 means
 * refusal, and any other response counts as verified. Network and other exceptions become
 * NetworkError or OtherError with the machine's current region.
 */
using IRetryPolicy = Dalrotia.Spotlight.Bootstrapper.Engine.Helper.Retry.IRetryPolicy;
using System;
using System.Globalization;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.Rest;
using Dalrotia.Spotlight.Bootstrapper.Core.Properties;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper.Retry;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
  [ExportEx(typeof (ICountryInfo))]
  internal class CountryInfo : ICountryInfo
  {
    /// <summary>
    /// A refusal needs both the 451 status and the 929 error code; FetchCountryData compares
    /// against the same values written as literals.
    /// </summary>
    private const int VerificationFailedStatusCode = 451;
    private const string VerificationFailedErrorCode = "929";
    /// <summary>
    /// Same value as the attempt limit passed to the retry policy and quoted as the total in each
    /// debug message.
    /// </summary>
    private const int MaxNumberOfRetries = 10;
    private readonly TimeSpan _retryIntervalIncrease = TimeSpan.FromSeconds(5.0);
    private readonly ILogger _logger = LoggerFactory.GetLogger<CountryInfo>();
    private readonly IBackendConfig _backendConfig;
    private readonly IRestClient _restClient;
    private readonly ICertificateInstaller _certificateInstaller;
    private readonly IRetryPolicy _retryPolicy;
    private readonly LazyInit<CountryInfo.CountryData> _countryData;

    public CountryInfo(
      IBackendConfig backendConfig,
      IRestClient restClient,
      ICertificateInstaller certificateInstaller,
      IRetryPolicy retryPolicy)
    {
      this._backendConfig = backendConfig;
      this._restClient = restClient;
      this._certificateInstaller = certificateInstaller;
      this._retryPolicy = retryPolicy;
      this._countryData = new LazyInit<CountryInfo.CountryData>(new Func<CountryInfo.CountryData>(this.FetchCountryData));
    }

    public VerificationResult VerificationResult => this._countryData.Value.VerificationResult;

    public RegionInfo Region => this._countryData.Value.RegionInfo;

    private CountryInfo.CountryData FetchCountryData()
    {
      this.EnsureRequiredCertificatesAreInstalled();
      try
      {
        // An exception thrown out of Execute lands in the catch blocks below; the callback only
        // logs each failed attempt and its number out of 10.
        RestResponse restResponse = this._retryPolicy.Execute<RestResponse>((Func<RestResponse>) (() => this._restClient.Get(this._backendConfig.GetResourceUrl("v2/ping"))), 10, this._retryIntervalIncrease, (Action<Exception, int>) ((ex, attempt) => this._logger.Debug(string.Format("Error requesting ping resource: {0}, attempt {1} of {2}", (object) ex, (object) attempt, (object) 10))));
        VerificationResult verificationResult;
        // Example: status 451 with Error.Code "929" gives RefusedByBackend; status 451 with no
        // Error, or status 200, gives Verified, because a null Error makes the code test false.
        if ((int) restResponse.StatusCode != 451 || !(restResponse.Error?.Code == "929"))
          verificationResult = VerificationResult.Verified;
        else
          verificationResult = VerificationResult.RefusedByBackend;
        // A missing country header yields null, which GetRegion turns into the machine's current
        // region.
        return new CountryInfo.CountryData(verificationResult, this.GetRegion(restResponse.Headers.GetValueOrDefault<string, string>("X-Dalrotia-Country-Code", null)));
      }
      catch (WebException ex)
      {
        this._logger.Warn((Exception) ex, "Network error requesting ping resource");
        return new CountryInfo.CountryData(VerificationResult.NetworkError);
      }
      catch (Exception ex)
      {
        this._logger.Error(ex, "Error requesting ping resource");
        return new CountryInfo.CountryData(VerificationResult.OtherError);
      }
    }

    /// <summary>
    /// Turns a code such as "DE" into its RegionInfo; a null or empty code, or one the RegionInfo
    /// constructor rejects by throwing (logged), falls back to RegionInfo.CurrentRegion.
    /// </summary>
    private RegionInfo GetRegion(string countryCode)
    {
      try
      {
        if (!string.IsNullOrEmpty(countryCode))
          return new RegionInfo(countryCode);
      }
      catch (Exception ex)
      {
        this._logger.Error(ex, "Invalid country identifier " + countryCode);
      }
      return RegionInfo.CurrentRegion;
    }

    private void EnsureRequiredCertificatesAreInstalled()
    {
      this._logger.Info("Ensure that required SSL certificates for country verification are installed ...");
      // The certificate comes from an embedded resource and is meant for the Root store.
      CertificateInfo certificateInfo = new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.DigiCert_Global_Root_CA_2006), StoreName.Root);
      try
      {
        this._certificateInstaller.EnsureInstalled(certificateInfo.Certificate, certificateInfo.StoreName);
        this._logger.Info("Required SSL certificates for country certification OK.");
      }
      catch (Exception ex)
      {
        string subject;
        // Install failures are only logged, so the ping request still runs; the subject is left
        // blank when it can't be read.
        string message = "Failed to install certificate " + (certificateInfo.Certificate.TryGetSubject(out subject) ? subject : string.Empty) + "': " + ex.Message;
        this._logger.Warn(message);
      }
    }

    /// <summary>
    /// A null region, as passed on the error paths, is replaced by the current region, so Region is
    /// never null.
    /// </summary>
    private sealed class CountryData
    {
      public CountryData(VerificationResult verificationResult, RegionInfo regionInfo = null)
      {
        this.VerificationResult = verificationResult;
        this.RegionInfo = regionInfo ?? RegionInfo.CurrentRegion;
      }

      public VerificationResult VerificationResult { get; }

      public RegionInfo RegionInfo { get; }
    }
  }
}
