/*
 * Handles license operations for the host: it reads the stored license through the store backend,
 * refreshes it from the provider backend, and answers license, feature and Connect requests from
 * the stored copy. Validation runs on a long-running background task started by
 * StartPeriodicalValidation, which waits a first delay and then repeats at a fixed period until
 * Dispose cancels the shared token, or once on demand through ForcePeriodicalValidation. Both
 * paths take the same lock, so only one validation loads, fetches and saves the license at a time.
 * The feature store backend is loaded as soon as it is injected and unloaded on Dispose.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Practices.Unity;
using System.Threading.Tasks;

using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Core.BackendInterfaces;
using Dalrotia.GameBooster.Core.Host.Utilities;

using Dalrotia.GameBooster.Core.Service.BackendInterfaces;
using Dalrotia.GameBooster.Core.Service.Utilities;
using Dalrotia.GameBooster.Core.CommonUtils.Launcher;

namespace Dalrotia.GameBooster.Core.Host.Services
{
    using TaskFactory = Dalrotia.GameBooster.Core.CommonUtils.TaskFactory;

    /// <summary>
    /// Container and the three backends come from property injection; the license store and
    /// provider backends are used without null checks, while the feature store backend is checked
    /// before use.
    /// </summary>
    public class LicenseService : ILicenseServiceHost, IDisposable
    {
        /// <summary>
        /// Container instance (injected property).
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Shared by the periodic task and Dispose: cancelling it ends the loop and wakes any wait
        /// in progress early instead of letting it run to its full delay.
        /// </summary>
        readonly CancellationTokenSource _cancellationToken = new CancellationTokenSource();
        /// <summary>
        /// Serializes ValidateLicense between the periodic loop and ForcePeriodicalValidation, so
        /// two load-fetch-save cycles cannot interleave and overwrite each other's saved license.
        /// </summary>
        readonly object _validationLock = new object();

        /// <summary>
        /// Bounds in milliseconds used by GetCheckIntervals; the maximum period, 43200000 ms, is 12
        /// hours and is also the default period.
        /// </summary>
        const int ValidateMinCheckPeriod = 100;
        const int ValidateMaxCheckPeriod = 43200000;
        const int ValidateMinFirstCheckDelay = 100;

        /// <summary>
        /// Stays null until injected; GetFeature and Dispose both check it before use.
        /// </summary>
        ILicenseFeatureStoreBackend _licenseFeatureStoreBackend = null;

        /// <summary>
        /// Holds the running periodic task, or null when none has started or the loop has ended;
        /// StartPeriodicalValidation starts a task only when this is null.
        /// </summary>
        Task _validateThread = null;

        [Dependency]
        public ILicenseFeatureStoreBackend LicenseFeatureStoreBackendBackend
        {
            get
            {
                return _licenseFeatureStoreBackend;
            }
            // Injecting a store loads it at once, so it is ready before GetFeature first reads it.
            set
            {
                _licenseFeatureStoreBackend = value;

                if (_licenseFeatureStoreBackend != null)
                {
                    _licenseFeatureStoreBackend.Load();
                }
            }
        }

        [Dependency]
        public ILicenseStoreBackend LicenseStoreBackend
        {
            get;
            set;
        }

        [Dependency]
        public ILicenseProviderBackend LicenseProviderBackend
        {
            get;
            set;
        }
        
        /// <summary>
        /// Loads the license from the store.
        /// </summary>
        /// <returns>Loaded license</returns>
        private LicenseStoreBackendData LoadLicense()
        {
            // The license store backend receives a cleared record by ref and may fill or replace
            // it.
            var license = new LicenseStoreBackendData();
            license.Clear();

            LicenseStoreBackend.Load(ref license);

            return license;
        }

        private void SaveLicense(LicenseStoreBackendData license)
        {
            LicenseStoreBackend.Save(license);
        }

        /// <summary>
        /// Reads both intervals from the MyA settings section when an ISettingsService is
        /// registered, otherwise uses the defaults, then checks each against its range.
        /// </summary>
        private void GetCheckIntervals(out int firstCheckDelay, out int checkPeriod)
        {
            var defaultFirstCheckDelay = TaskDelay.Get(TaskDelayItem.MediumDelay);
            if (Container.IsRegistered<ISettingsService>())
            {
                var settingsService = Container.Resolve<ISettingsService>();

                firstCheckDelay = ServiceHelper.ReadSetting(
                    settingsService,
                    SettingsSections.MyA,
                    MyAKeys.FirstCheckDelay,
                    defaultFirstCheckDelay
                    );

                checkPeriod = ServiceHelper.ReadSetting(
                    settingsService,
                    SettingsSections.MyA,
                    MyAKeys.CheckPeriod,
                    ValidateMaxCheckPeriod
                    );
            }
            else
            {
                firstCheckDelay = defaultFirstCheckDelay;
                checkPeriod = ValidateMaxCheckPeriod;
            }

            // The default first delay is also its upper bound, so settings can only shorten it; an
            // out-of-range value falls back to the default rather than to the nearest bound.
            if (firstCheckDelay < ValidateMinFirstCheckDelay || firstCheckDelay > defaultFirstCheckDelay)
            {
                firstCheckDelay = defaultFirstCheckDelay;
            }

            // Example: a stored period of 50 ms or 50,000,000 ms becomes 43,200,000 ms, while
            // 60,000 ms is kept.
            if (checkPeriod < ValidateMinCheckPeriod || checkPeriod > ValidateMaxCheckPeriod)
            {
                checkPeriod = ValidateMaxCheckPeriod;
            }
        }

        /// <summary>
        /// Resolves the named pipe client on each call and passes it, the container and the wait
        /// flag to ServiceHelper.
        /// </summary>
        private void UpdateAmeStatus(bool wait)
        {
            Log.Verbose(LogModule.Licensing, "Updating AME status");

            ServiceHelper.UpdateAmeStatus(
                Container.Resolve<ISimpleNamedPipeClient>(),
                Container,
                wait
                );
        }

        /// <summary>
        /// Pro needs all four conditions at once; a Pro license that expired yesterday, or any
        /// exception while checking, yields Free.
        /// </summary>
        private LicenseProduct GetProductFromLicense(LicenseStoreBackendData license)
        {
            try
            {
                if (license != null
                    && license.Product() == LicenseStoreBackendProduct.Pro
                    && license.Available()
                    && license.ExpirationDate > DateTime.Now)
                {
                    return LicenseProduct.Pro;
                }
                else
                {
                    return LicenseProduct.Free;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Licensing, "Unable to get product from license: " + ex.Message);

                return LicenseProduct.Free;
            }
        }

        /// <summary>
        /// With onlyUserData false it refreshes the full license, removes the expiry of an orphaned
        /// license and updates the AME status; with true it only refreshes user data. Exceptions
        /// are logged and swallowed, so the periodic loop keeps running.
        /// </summary>
        private void ValidateLicense(bool onlyUserData)
        {
            try
            {
                LicenseStoreBackendData license = LoadLicense();

                if (!onlyUserData)
                {
                    var productBefore = license.Product();

                    // The returned status is only logged, and the license is saved whatever it is.
                    int status = LicenseProviderBackend.GetLicenseData(ref license);

                    Log.Verbose(LogModule.Licensing, "Validate: License fetch returned: " + status);

                    SaveLicense(license);

                    // Clean up un-validated license data after three months (but only that).
                    if (license.LastCheckDate < DateTime.Now.AddMonths(-3))
                    {
                        Log.Verbose(LogModule.Licensing, "Validate: Got an orphaned license");

                        // DateTime.MinValue fails the expiry test in GetProductFromLicense, so the
                        // license reads as Free while its other fields stay stored.
                        license.ExpirationDate = DateTime.MinValue;

                        SaveLicense(license);
                    }

                    // Only the full-license path updates the AME status, with wait set to true;
                    // the user-data path leaves it alone.
                    UpdateAmeStatus(true);
                }
                else
                {
                    int status = LicenseProviderBackend.GetUserData(ref license);

                    Log.Verbose(LogModule.Licensing, "Validate: User fetch returned: " + status);

                    SaveLicense(license);
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Licensing, "License validation failed: " + ex.Message);
            }
        }

        private void InitValidateLicenseThread()
        {
            // Intervals are read once when the task starts, so changed settings take effect only
            // on a new task.
            _validateThread = TaskFactory.Start(
                "ValidateLicense",
                () =>
                {
                    int firstCheckDelay;
                    int checkPeriod;
                    GetCheckIntervals(out firstCheckDelay, out checkPeriod);

                    Log.Spam(LogModule.Licensing, string.Format("License FirstCheckDelay = {0}, CheckPeriod = {1}", TimeSpan.FromMilliseconds(firstCheckDelay), TimeSpan.FromMilliseconds(checkPeriod)));

                    try
                    {
                        // Returns early when the token is cancelled, so Dispose does not have to
                        // wait out the delay.
                        _cancellationToken.Token.WaitHandle.WaitOne(firstCheckDelay);

                        while (!_cancellationToken.IsCancellationRequested)
                        {
                            lock (_validationLock)
                            {
                                ValidateLicense(false);
                            }

                            _cancellationToken.Token.WaitHandle.WaitOne(checkPeriod);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LogModule.Licensing, "Unknown error during periodical license validation: " + ex.Message);
                    }

                    // Clearing the field after the loop ends or fails lets a later
                    // StartPeriodicalValidation start a new task.
                    _validateThread = null;
                },
                _cancellationToken.Token,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default
            );
        }

        /// <summary>Gets the license data from the service.</summary>
        /// <returns>
        /// A license.
        /// </returns>
        public LicenseResponse GetLicense()
        {
            // Starts as Ok; on an exception it turns to Fail with Free and no username, while
            // fields set before the exception keep their values.
            var response = new LicenseResponse
                           {
                               Response = EResponse.Ok
                           };

            try
            {
                var license = LoadLicense();

                response.Available = license.Available();
                response.Serial = license.Serial;
                response.Product = GetProductFromLicense(license);
                response.Expiration = license.ExpirationDate;
                response.Subscription = license.Subscription;
                response.IsBeta = license.IsBeta;
                response.Username = license.UserName;
                response.Email = license.Email;

                // A non-empty serial is logged only as ***, while the other fields, including
                // username and email, are logged as they are.
                Log.Info(LogModule.Licensing, string.Format("GetLicense {0} {1} {2} {3} {4} {5} {6}", response.Available, string.IsNullOrEmpty(response.Serial) ? string.Empty : "***", response.Product, response.Expiration, response.IsBeta, response.Username, response.Email));
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Licensing, "GetLicenseState: Unknown error: " + ex.Message);

                response.Response = EResponse.Fail;
                response.Available = false;
                response.Product = LicenseProduct.Free;
                response.Username = string.Empty;
            }

            return response;
        }

        /// <summary>Forces periodical back-end validation of the license.</summary>
        /// <param name="args">The arguments.</param>
        /// <returns>
        /// An OPERATION_RESULT.
        /// </returns>
        public DefaultResponse ForcePeriodicalValidation(ForcePeriodicalValidationArgs args)
        {
            // Runs in the background and returns Ok at once, so the caller never sees the
            // validation result; if the periodic loop is validating, this run waits for the lock.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                                                                  {
                                                                      lock (_validationLock)
                                                                      {
                                                                          ValidateLicense(args.OnlyUserData);
                                                                      }
                                                                  }
                );

            return new DefaultResponse
                   {
                       Response = EResponse.Ok
                   };
        }

        /// <summary>Updates the ame status.</summary>
        /// <returns>
        /// An OPERATION_RESULT.
        /// </returns>
        public DefaultResponse UpdateAmeStatus()
        {
            // Unlike the validation paths, this call passes false as the wait flag.
            UpdateAmeStatus(false);

            return new DefaultResponse
                   {
                       Response = EResponse.Ok
                   };
        }

        /// <summary>
        /// Starts the periodical validation.
        /// </summary>
        /// <returns></returns>
        public DefaultResponse StartPeriodicalValidation()
        {
            // A call made while the loop is running starts nothing and still returns Ok.
            if (_validateThread == null)
            {
                InitValidateLicenseThread();
            }

            return new DefaultResponse
            {
                Response = EResponse.Ok
            };
        }

        public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args)
        {
            // Disabled is the default answer when there is no feature store or when the entry
            // matches no case below.
            var response = new LicenseFeatureResponse
            {
                Response = EResponse.Ok,
                Available = LicenseFeatureAvailable.Disabled
            };

            if (_licenseFeatureStoreBackend == null)
            {
                Log.Error(LogModule.Licensing, "GetFeature: No valid feature store to check " + args.Feature);

                return response;
            }

            // The product (Free or Pro) is cast to int and, with the feature name as a string,
            // keys the lookup in the feature store.
            int productId = (int)GetProductFromLicense(LoadLicense());

            LicenseFeatureStoreEntry entry = _licenseFeatureStoreBackend.GetEntry(productId, args.Feature.ToString());

            Log.Verbose(LogModule.Licensing, string.Format("GetLicenseState: ProductId: {0}, Feature: {1}, Entry: {2}", productId, args.Feature, entry));

            // Each listed store entry maps to the response value of the same name; any other value
            // leaves the response Disabled.
            switch (entry)
            {
                case LicenseFeatureStoreEntry.Enabled:
                    response.Available = LicenseFeatureAvailable.Enabled;
                    break;
                case LicenseFeatureStoreEntry.Disabled:
                    response.Available = LicenseFeatureAvailable.Disabled;
                    break;
                case LicenseFeatureStoreEntry.Hidden:
                    response.Available = LicenseFeatureAvailable.Hidden;
                    break;
            }

            return response;
        }
        
        public void Dispose()
        {
            // Cancelling stops the periodic loop at its next check and wakes its current wait.
            _cancellationToken.Cancel();

            _cancellationToken.Token.WaitHandle.WaitOne(1000);

            if (_licenseFeatureStoreBackend != null)
            {
                // Unloading here pairs with the Load done when the store was injected.
                _licenseFeatureStoreBackend.Unload();
            }
        }

        /// <summary>
        /// Opens the Connect section.
        /// </summary>
        /// <param name="args">Connect specification.</param>
        /// <returns>An Ok response; failures to open Connect are logged</returns>
        public DefaultResponse OpenConnect(ConnectSectionArgs args)
        {
            // Runs in the background and returns Ok at once; a failure to open Connect is only
            // logged.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                // For the Unlock section the AME status is updated first, waiting on the update,
                // before Connect opens.
                if (args.Section == ConnectSection.Unlock)
                {
                    UpdateAmeStatus(true);
                }

                var helper = new LicenseHelper(Container);
                // The license is loaded fresh here, so Connect sees what is stored at that moment.
                var success = helper.OpenConnect(
                    section: args.Section, 
                    license: LoadLicense()
                );
                if (!success)
                {
                    Log.Error(LogModule.Licensing, "Could not open Connect");
                }
            }
                );

            return new DefaultResponse
            {
                Response = EResponse.Ok
            };
        }
    }
}
