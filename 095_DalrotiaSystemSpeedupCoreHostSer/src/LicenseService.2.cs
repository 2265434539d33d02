using System;
using System.IO;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Declaration of the service class
    /// </summary>
    public class LicenseService : HostBaseService
    {
        // Registry data
        private readonly string _generalRegKeyName = string.Format(@"HKEY_LOCAL_MACHINE\Software\Dalrotia\{0}\General", "Speedup");

        // used for mutal locking
        private readonly object _getLicenseLock = new object();

        /// <summary>
        /// Loaded as soon as it is assigned and unloaded in Dispose; GetFeature falls back to
        /// Limited while it is null.
        /// </summary>
        private ILicenseFeatureStoreBackend _licenseFeatureStoreBackend;

        /// <summary>
        /// Unity container with all components that need data
        /// </summary>
        public IUnityContainer Container { get; set; }
            
        /// <summary>
        /// Gets or sets the license feature store.
        /// </summary>
        /// <value>
        /// The license feature store.
        /// </value>
        public ILicenseFeatureStoreBackend LicenseFeatureStoreBackendBackend
        {
            // Assigning a non-null store immediately calls Load on it, so a store must be ready to
            // load when injected.
            get { return _licenseFeatureStoreBackend; }
            set
            {
                _licenseFeatureStoreBackend = value;
                if (null != _licenseFeatureStoreBackend)
                {
                    _licenseFeatureStoreBackend.Load();
                }
            }
        }

        /// <summary>
        /// Gets or sets the license store.
        /// </summary>
        /// <value>
        /// The license store.
        /// </value>
        public ILicenseStoreBackend LicenseStoreBackend { get; set; }

        /// <summary>
        /// Gets or sets the license provider.
        /// </summary>
        /// <value>
        /// The license provider.
        /// </value>
        public ILicenseProviderBackend LicenseProviderBackend { get; set; }

        private LicenseStoreBackendData LoadLicense()
        {
            // Cleared before Load so fields the store does not fill keep known defaults rather
            // than stale values.
            LicenseStoreBackendData license = new LicenseStoreBackendData();
            license.Clear();
            LicenseStoreBackend.Load(ref license);
            return license;
        }

        /// <summary>
        /// With writeGeneralDetailsOnly set, only the registry summary is written and the license
        /// store is left unchanged.
        /// </summary>
        private void SaveLicense(LicenseStoreBackendData license, bool writeGeneralDetailsOnly)
        {
            if (false == writeGeneralDetailsOnly)
            {
                LicenseStoreBackend.Save(license);
            }

            // Stored as yyyy-MM-dd with literal dashes, so the format does not depend on the
            // current culture.
            RegistryHelper.WriteString(_generalRegKeyName, "Expiration", license.ExpirationDate.ToString("yyyy'-'MM'-'dd"));
            // Any product other than Premium is reported as free, whether or not the license is
            // still available or unexpired.
            RegistryHelper.WriteString(_generalRegKeyName, "LicenseState", license.Product() != LicenseStoreBackendProduct.Premium ? "free" : "paid");
        }

        private void UpdateAmeStatus(bool wait)
        {
            Log.Verbose(LogModule.HostLicense, "Updating AME status");
            ServiceHelper.UpdateAmeStatus(Container, wait);
        }

        /// <summary>
        /// Premium only when the license is Premium, available and not yet expired; any exception
        /// while checking counts as Free.
        /// </summary>
        private LicenseProduct GetProductFromLicense(LicenseStoreBackendData license)
        {
            try
            {
                var premium = null != license
                              && LicenseStoreBackendProduct.Premium == license.Product()
                              && license.Available()
                              && license.ExpirationDate > DateTime.Now;

                return premium ? LicenseProduct.Premium : LicenseProduct.Free;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.HostLicense, "Unable to get product from license: " + e.Message);
                return LicenseProduct.Free;
            }
        }

        /// <summary>
        /// Occurs when the license has been validated.
        /// </summary>
        public event LicenseValidatedEventHandler LicenseValidated;

        /// <summary>
        /// Local subscribers are notified first, then a license.inf timestamp (yyyyMMddHHmmss) is
        /// written to the session directory; a failure in either is logged and not thrown.
        /// </summary>
        private void NotifyLicenseValidated()
        {
            try
            {
                var handler = LicenseValidated;
                if (handler != null)
                {
                    handler(this);
                }
                Log.Info(LogModule.HostLicense, "License validation is triggered, local subscribers = " + (null != handler), false);

                File.WriteAllText(Path.Combine(UserModeHelper.FullSessionDir, "license.inf"), DateTime.Now.ToString("yyyyMMddHHmmss"));
            }
            catch (Exception e)
            {
                Log.Error(LogModule.HostLicense, "Cannot write license validated file: " + e.Message);
            }
        }

        /// <summary>
        /// Full validation refreshes the license from the provider; with onlyUserData set, only the
        /// user data is refreshed and saved.
        /// </summary>
        private void GetLicenseFromBackend(bool onlyUserData)
        {
            try
            {
                LicenseStoreBackendData license = LoadLicense();
                if (false == onlyUserData)
                {
                    // Taken before the fetch so a product change can trigger a statistics reset
                    // and a new quick scan.
                    var previousProduct = license.Product();

                    int licenseFetchResult = LicenseProviderBackend.GetLicenseData(ref license);
                    Log.Verbose(LogModule.HostLicense, "Validate: License fetch returned: " + licenseFetchResult);
                    // A result of -2 means no licenses were found, so the expiration is cleared to
                    // MinValue, which later counts as not premium.
                    if (-2 == licenseFetchResult)
                    {
                        Log.Verbose(LogModule.HostLicense, "Validate: No licenses found");
                        license.ExpirationDate = DateTime.MinValue;
                    }

                    // check if expiration date is available, but last check date is way too old
                    // in that case reset the expiration date
                    SaveLicense(license, false);
                    // A license whose last successful check is more than three months old is
                    // treated as orphaned and expired, even if its expiration date is still in the
                    // future.
                    if (license.ExpirationDate > DateTime.MinValue)
                    {
                        // hardcoded time out to kill the record on client if server is still not back for too long
                        if (license.LastCheckDate < DateTime.Now.AddMonths(-3))
                        {
                            Log.Verbose(LogModule.HostLicense, "Validate: Got an orphaned license");
                            license.ExpirationDate = DateTime.MinValue;
                            SaveLicense(license, false);
                        }
                    }

                    // Writes the registry summary once more after any orphan reset; the store
                    // already holds the same data.
                    SaveLicense(license, true);

                    // Waits for the AME status update before subscribers are told the license was
                    // validated.
                    UpdateAmeStatus(true);
                    NotifyLicenseValidated();

                    // if the license product has changed, restart the quickscan so that the right cleaners can be enabled/disabled
                    if (license.Product() != previousProduct)
                    {
                        Log.Verbose(LogModule.HostLicense, "License validation returned changed product");

                        // clear all the statistics 
                        CleanerCommonUtils.ClearStatistics(Container.Resolve<IDatabaseService>());

                        // recalculate statistics - also check whether there are still items that are not counted
                        CleanerCommonUtils.PerformQuickScan(Container, ThreadPriority.Lowest);
                    }
                }
                else
                {
                    int userFetchResult = LicenseProviderBackend.GetUserData(ref license);
                    Log.Verbose(LogModule.HostLicense, "Validate: User fetch returned: " + userFetchResult);
                    SaveLicense(license, false);
                    NotifyLicenseValidated();
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.HostLicense, "License validation failed: " + e.Message);
            }
        }

        /// <summary>
        /// Does nothing when no IAcpService is registered, so Init and Dispose work without it.
        /// </summary>
        private void ChangeAcpNotificationRegistration(bool doRegister)
        {
            if (false == Container.IsRegistered<IAcpService>())
            {
                return;
            }

            if (doRegister)
            {
                Container.Resolve<IAcpService>().SubscriptionNotification += OnAcpSubscriptionNotification;
            }
            else
            {
                Container.Resolve<IAcpService>().SubscriptionNotification -= OnAcpSubscriptionNotification;
            }
        }

        /// <summary>
        /// Runs in the background and sleeps 5 seconds first so ACP can deliver related
        /// notifications before the license is fetched.
        /// </summary>
        private void OnAcpSubscriptionNotification(object sender, string verb, string path)
        {
            // invoke the license fetch in a separate task to give ACP a chance to send other notifications first

            Log.Verbose(LogModule.HostLicense, string.Format("Received ACP notification: {0} {1}", verb, path));
            TaskFactory.Start(
                System.Reflection.MethodInfo.GetCurrentMethod().Name,
                () =>
                {
                    Thread.Sleep(5000);

                    bool onlyUserData;
                    switch (path)
                    {
                        // Only post and put on users, post and put on licenses, and put on devices
                        // cause validation; other verbs and paths are ignored.
                        case "/v2/users":
                            if (verb == "post" || verb == "put")
                            {
                                // User and device changes trigger a full license fetch only when a
                                // user name is already stored; otherwise only user data is
                                // refreshed.
                                onlyUserData = false == string.IsNullOrWhiteSpace(LoadLicense().UserName);
                                ValidateLicense(new ValidateLicenseArgs() { OnlyUserData = onlyUserData });
                            }
                            break;

                        case "/v2/licenses":
                            if (verb == "post" || verb == "put")
                            {
                                ValidateLicense(new ValidateLicenseArgs() { OnlyUserData = false });
                            }
                            break;

                        case "/v2/devices":
                            if (verb == "put")
                            {
                                onlyUserData = false == string.IsNullOrWhiteSpace(LoadLicense().UserName);
                                ValidateLicense(new ValidateLicenseArgs() { OnlyUserData = onlyUserData });
                            }
                            break;
                    }
                },
                null);
        }

        /// <summary>
        /// Gets the license response object based on latest available data
        /// </summary>
        /// <returns>Returns the LicenseResponse object (with a string with the state) and the backend service identification</returns>
        public LicenseResponse GetLicense()
        {
            // Starts as Ok; on any failure it is switched to Error with Free, unavailable and an
            // empty user name.
            var response = new LicenseResponse { Response = EResponse.Ok };
            try
            {
                LicenseStoreBackendData license = LoadLicense();
                response.Available = license.Available();
                response.Serial = license.Serial;
                response.Product = GetProductFromLicense(license);
                response.Expiration = license.ExpirationDate;
                response.Subscription = license.Subscription;
                response.IsBeta = license.IsBeta;
                response.Username = license.UserName;
                response.Email = license.Email;

                Log.Info(LogModule.HostLicense, string.Format("GetLicense {0} {1} {2} {3} {4} {5} {6}",
                    response.Available, response.Serial, response.Product, response.Expiration, response.IsBeta, response.Username, response.Email), false);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.HostLicense, "GetLicenseState: Unknown error: " + e.Message);
                response.Response = EResponse.Error;
                response.Available = false;
                response.Product = LicenseProduct.Free;
                response.Username = string.Empty;
            }

            return response;
        }

        /// <summary>
        /// Validates the license.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>Returns the DefaultResponse object with the result of the operation</returns>
        public DefaultResponse ValidateLicense(ValidateLicenseArgs args)
        {
            // Serializes validations from notifications, ActivateLicense and direct calls so
            // stored license data is not written by two fetches at once.
            lock (_getLicenseLock)
            {
                GetLicenseFromBackend(args.OnlyUserData);
            }

            // Always reports Ok; errors inside the fetch are only logged.
            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Perform 1 time start initialization
        /// </summary>
        /// <returns>Returns the DefaultResponse object with the result of the operation</returns>
        public DefaultResponse Init()
        {
            ChangeAcpNotificationRegistration(true);

            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Updates the AME status
        /// </summary>
        /// <returns></returns>
        public DefaultResponse UpdateAmeStatus()
        {
            UpdateAmeStatus(false);
            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Gets the feature availability and returns the information
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>Returns a LicenseStateResponse object with a boolean to indicate if the feature is enabled and the backend service identification.</returns>
        public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args)
        {
            // Defaults to Limited, which is also returned for any store entry not matched below.
            var response = new LicenseFeatureResponse { Response = EResponse.Ok, Available = LicenseFeatureAvailable.Limited };
            if (null == _licenseFeatureStoreBackend)
            {
                Log.Error(LogModule.HostLicense, "GetFeature: No valid feature store to check " + args.Feature);
                return response;
            }

            // The feature is looked up by the effective product, so an expired Premium license is
            // checked as Free.
            var productId = (int)GetProductFromLicense(LoadLicense());
            var licenseEntry = _licenseFeatureStoreBackend.GetEntry(productId, args.Feature.ToString());
            Log.Verbose(LogModule.HostLicense, string.Format("GetLicenseState: ProductId: {0}, Feature: {1}, Entry: {2}", productId, args.Feature, licenseEntry));

            switch (licenseEntry)
            {
                case LicenseFeatureStoreEntry.FeatureNotAvailable:
                    response.Available = LicenseFeatureAvailable.Limited;
                    break;
                case LicenseFeatureStoreEntry.FeatureAvailable:
                    response.Available = LicenseFeatureAvailable.Available;
                    break;
                case LicenseFeatureStoreEntry.FeatureNotTested:
                    response.Available = LicenseFeatureAvailable.NotTested;
                    break;
            }

            return response;
        }

        /// <summary>
        /// Performs the tasks needed at object destruction time.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribes from ACP before unloading the feature store so no late notification
            // uses an unloaded store.
            ChangeAcpNotificationRegistration(false);
            if (null != _licenseFeatureStoreBackend)
            {
                _licenseFeatureStoreBackend.Unload();
            }
        }

        /// <summary>
        /// Triggers a validation call. Can be delayed with a number of milliseconds
        /// </summary>
        /// <param name="args">The <see cref="LicenseActivateArgs"/> to use.</param>
        /// <returns>A response informing if the opertation was successful or not.</returns>
        public DefaultResponse ActivateLicense(LicenseActivateArgs args)
        {
            Log.Verbose(LogModule.HostLicense, string.Format("Forcing a license validation (delay: {0})", args.Delay));
            TaskFactory.Start(System.Reflection.MethodInfo.GetCurrentMethod().Name,
                              () =>
                              {
                                  // A delay of zero or less starts the validation without waiting.
                                  if (args.Delay > 0)
                                  {
                                      Thread.Sleep(args.Delay);
                                  }

                                  ValidateLicense(new ValidateLicenseArgs() { OnlyUserData = false });
                              },
                              null);

            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Opens Connect for the desired section
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>A response informing if the opertation was successful or not.</returns>
        public DefaultResponse OpenConnect(ConnectArgs args)
        {
            TaskFactory.Start(System.Reflection.MethodInfo.GetCurrentMethod().Name,
                              () =>
                                  {
                                      // The AME status is refreshed, waiting for it to finish,
                                      // only before opening the shop section.
                                      if (args.Section == ConnectSection.Shop)
                                      {
                                          UpdateAmeStatus(true);
                                      }

                                      var helper = new LicenseHelper(Container);
                                      if (false == helper.OpenConnect(args.Section, LoadLicense()))
                                      {
                                          Log.Error(LogModule.HostLicense, "Could not open Connect");
                                      }
                                  },
                              null);

            return new DefaultResponse { Response = EResponse.Ok };
        }
    }
}
