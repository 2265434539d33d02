/*
 * Keeps the host's license state in step with a remote provider and answers license and feature
 * queries from a local store. Fetches go through GetLicenseFromBackend, which writes the result to
 * the store backend and to registry values, refreshes AME status and signals validation. It
 * signals both to in-process subscribers and by writing a timestamp file into the session
 * directory. Reads go through LoadLicense, which falls back to a full fetch when nothing is
 * stored. Init subscribes to ACP subscription notifications, and Dispose removes that subscription
 * and unloads the feature store. ACP changes, ActivateLicense and ValidateLicense all lead to a
 * new fetch.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Security;
    using System.Threading;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
    using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using Microsoft.Practices.Unity;
    using Log = Dalrotia.SystemSpeedup.Core.Common.Library.Log;
    using LogModule = Dalrotia.SystemSpeedup.Core.Common.Library.LogModule;

    public class LicenseService : HostBaseService, ILicenseServiceHost
    {
        /// <summary>
        /// Registry key that receives the summary values written by SaveLicense.
        /// </summary>
        private readonly string _generalRegKeyName = $"HKEY_LOCAL_MACHINE\\Software\\Dalrotia\\{"Speedup"}\\General";
        /// <summary>
        /// Guards the fetch inside ValidateLicense, so concurrent validation requests from ACP
        /// notifications, ActivateLicense and host calls run one at a time.
        /// </summary>
        private readonly object _getLicenseLock = new object();
        private ILicenseFeatureStoreBackend _licenseFeatureStoreBackend;

        /// <summary>
        /// Raised synchronously on the fetching thread by NotifyLicenseValidated, after each full
        /// or user-only fetch that did not throw first.
        /// </summary>
        public event LicenseValidatedEventHandler LicenseValidated;

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public ILicenseFeatureStoreBackend LicenseFeatureStoreBackendBackend
        {
            get
            {
                return _licenseFeatureStoreBackend;
            }

            set
            {
                // The backend's Load is called as soon as it is injected, so GetFeature can query
                // it without a separate initialization step; a null value skips the call and makes
                // GetFeature fall back to its default answer.
                _licenseFeatureStoreBackend = value;
                _licenseFeatureStoreBackend?.Load();
            }
        }

        [Dependency]
        public ILicenseStoreBackend LicenseStoreBackend { get; set; }

        [Dependency]
        public ILicenseProviderBackend LicenseProviderBackend { get; set; }

        private LicenseStoreBackendData LoadLicense()
        {
            LicenseStoreBackendData license = new LicenseStoreBackendData();
            // Load fills the record through the ref argument and reports success; on success the
            // stored record is returned without contacting the provider.
            if (this.LicenseStoreBackend.Load(ref license))
            {
                return license;
            }

            // Nothing usable is stored, so a full fetch runs (false means not user-only), which
            // saves a fresh record. The second Load's result is not checked, so the caller gets
            // whatever record it leaves behind.
            this.GetLicenseFromBackend(false);
            this.LicenseStoreBackend.Load(ref license);
            return license;
        }

        private void SaveLicense(LicenseStoreBackendData license, bool writeGeneralDetailsOnly)
        {
            // With writeGeneralDetailsOnly set, the store is left untouched and only the two
            // registry summary values below are rewritten.
            if (!writeGeneralDetailsOnly)
            {
                this.LicenseStoreBackend.Save(license);
            }

            // The quoted hyphens are literal, so the value is always year-month-day with hyphens
            // whatever the culture's date separator. A record with no license (DateTime.MinValue)
            // is written as 0001-01-01.
            RegistryHelper.WriteString(
                this._generalRegKeyName,
                "Expiration",
                license.ExpirationDate.ToString("yyyy'-'MM'-'dd"));
            // Depends only on the product origin, not on expiry or availability, so an expired
            // license of that origin is still recorded as paid.
            RegistryHelper.WriteString(
                this._generalRegKeyName,
                "LicenseState",
                license.Product() == LicenseStoreBackendProduct.LicenseProductOriginAvbs ? "paid" : "free");
        }

        private void UpdateAmeStatus(bool wait)
        {
            Log.Verbose(LogModule.LicenseService, "Updating AME status");
            // The wait flag is passed through; fetches pass true and the public UpdateAmeStatus
            // passes false.
            ServiceHelper.UpdateAmeStatus(this.Container, wait);
        }

        private LicenseProduct GetProductFromLicense(LicenseStoreBackendData license)
        {
            try
            {
                // Pro needs all four conditions at once. For example, a record whose expiration
                // was reset to DateTime.MinValue by GetLicenseFromBackend yields Free even if its
                // product and availability match.
                return license != null
                       && license.Product() == LicenseStoreBackendProduct.LicenseProductOriginAvbs
                       && license.Available()
                       && license.ExpirationDate > DateTime.Now
                           ? LicenseProduct.LicenseTunerPro
                           : LicenseProduct.LicenseTunerFree;
            }
            catch (Exception ex)
            {
                // Any exception from the record's accessors is logged and downgraded to the free
                // product rather than passed to callers such as GetLicense and GetFeature.
                Log.Error(LogModule.LicenseService, "Unable to get product from license: " + ex.Message);
                return LicenseProduct.LicenseTunerFree;
            }
        }

        /// <summary>
        /// This invokes an event with syncronous subscribers
        /// and writes the license validated file for the GUI.
        /// </summary>
        private void NotifyLicenseValidated()
        {
            try
            {
                // Copying the delegate to a local first means an unsubscribe on another thread
                // between the null check and the call cannot leave a null delegate to invoke.
                LicenseValidatedEventHandler temp = this.LicenseValidated;
                Log.Info(
                    LogModule.LicenseService,
                    "License validation is triggered, local subscribers = " + (temp != null),
                    false);
                if (temp != null)
                {
                    temp(this);
                }

                // GUI subscribers
                Log.Info(LogModule.LicenseService, "License validation is triggered, remote subscribers", false);
                // The GUI side watches this file; its content is the local time as a 14-digit
                // yyyyMMddHHmmss string.
                string path = Path.Combine(UserModeHelper.FullSessionDir, "license.inf");
                // If the session directory or an existing file fails these path checks, a
                // SecurityException skips the write and goes to the catch below, which only logs.
                // The in-process event above has already been raised by then.
                if (Directory.Exists(UserModeHelper.FullSessionDir)
                    && !FileSystemSecurityHelper.IsActualPath(UserModeHelper.FullSessionDir))
                {
                    throw new SecurityException("Invalid path");
                }

                if (File.Exists(path) && !FileSystemSecurityHelper.IsActualFileName(path))
                {
                    throw new SecurityException("Invalid file name");
                }

                // Creates the file or overwrites it; an absent session directory makes this throw,
                // which is likewise only logged.
                File.WriteAllText(path, DateTime.Now.ToString("yyyyMMddHHmmss"));
                Log.Info(LogModule.LicenseService, "License validation finished", false);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.LicenseService, "Cannot write license validated file: " + ex.Message);
            }
        }

        /// <summary>
        /// onlyUserData chooses between a full license fetch and a refresh of user fields on the
        /// stored record. Any exception is logged and swallowed, so callers such as ValidateLicense
        /// still report success.
        /// </summary>
        private void GetLicenseFromBackend(bool onlyUserData)
        {
            try
            {
                var license = new LicenseStoreBackendData();

                if (!onlyUserData)
                {
                    int result = this.LicenseProviderBackend.GetLicenseData(ref license);
                    Log.Verbose(LogModule.LicenseService, "Validate: License fetch returned: " + result);
                    // An empty answer from the provider is turned into an explicit "no license" by
                    // setting the expiration to DateTime.MinValue before saving.
                    if (result == (int)LicenseStoreBackendFetchResult.FetchResultNoLicenses)
                    {
                        Log.Verbose(LogModule.LicenseService, "Validate: No licenses found");
                        license.ExpirationDate = DateTime.MinValue;
                    }

                    // Saved once as fetched, before the staleness check below may change the
                    // expiration and save again.
                    this.SaveLicense(license, false);

                    if (license.ExpirationDate > DateTime.MinValue)
                    {
                        // A license whose last check is more than three months old is treated as
                        // orphaned and stored as unlicensed. For example, a LastCheckDate four
                        // months back is before DateTime.Now.AddMonths(-3), so its expiration
                        // becomes DateTime.MinValue.
                        if (license.LastCheckDate < DateTime.Now.AddMonths(-3))
                        {
                            Log.Verbose(LogModule.LicenseService, "Validate: Got an orphaned license");
                            license.ExpirationDate = DateTime.MinValue;
                            this.SaveLicense(license, false);
                        }
                    }

                    // Now, update with more general values
                    this.SaveLicense(license, true);
                    // Waits for the AME status update before signalling validation.
                    this.UpdateAmeStatus(true);
                    this.NotifyLicenseValidated();
                }
                else
                {
                    // The stored record is loaded first so the user data fetch adds to the
                    // existing license fields instead of saving a blank record over them. The Load
                    // result is not checked.
                    this.LicenseStoreBackend.Load(ref license);
                    int result = this.LicenseProviderBackend.GetUserData(ref license);
                    Log.Verbose(LogModule.LicenseService, "Validate: User fetch returned: " + result);
                    this.SaveLicense(license, false);
                    // The user-only path neither rewrites registry values separately (SaveLicense
                    // with false already does) nor refreshes AME status.
                    this.NotifyLicenseValidated();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.LicenseService, "License validation failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Subscribes to or unsubscribes from the ACP subscription notifications.
        /// </summary>
        /// <param name="doRegister">If true, perform registration, if false, unregister</param>
        private void ChangeAcpNotificationRegistration(bool doRegister)
        {
            // Without a registered ACP service both registration and removal silently do nothing.
            if (!Container.IsRegistered<IAcpService>())
            {
                return;
            }

            if (doRegister)
            {
                // Resolve is called for each change, so adding and removing the handler only match
                // if the container returns the same service instance both times.
                Container.Resolve<IAcpService>().SubscriptionNotification += this.OnAcpSubscriptionNotification;
            }
            else
            {
                Container.Resolve<IAcpService>().SubscriptionNotification -= this.OnAcpSubscriptionNotification;
            }
        }

        private void OnAcpSubscriptionNotification(object sender, string verb, string path)
        {
            Log.Verbose(LogModule.LicenseService, $"Received ACP notification: {verb} {path}");

            // We need to execute the following code asynchronousy, cause otherwise we are blocking the upcoming notifications
            TaskFactory.Start(
                MethodBase.GetCurrentMethod().Name,
                () =>
                    {
                        // prevent database locking : it's better to fetch the new data a little bit later
                        Thread.Sleep(5000);

                        Log.Verbose(LogModule.LicenseService, $"Fetching new data for path {path}");

                        ValidateLicenseArgs args = new ValidateLicenseArgs();
                        // Verb and path are compared exactly and case-sensitively; any other path
                        // or verb causes no fetch, but both log lines still run.
                        switch (path)
                        {
                            case "/v2/users":
                                if (verb == "post" || verb == "put")
                                {
                                    // A user-only refresh is enough only when a user name is
                                    // already stored; otherwise a full fetch is done. LoadLicense
                                    // may itself trigger a full fetch if nothing is stored.
                                    args.OnlyUserData = !string.IsNullOrWhiteSpace(this.LoadLicense().UserName);
                                    this.ValidateLicense(args);
                                }

                                break;
                            case "/v2/licenses":
                            case "/v2/app-instances":
                                if (verb == "post" || verb == "put")
                                {
                                    args.OnlyUserData = false;
                                    this.ValidateLicense(args);
                                }

                                break;
                            case "/v2/devices":
                                if (verb == "put")
                                {
                                    args.OnlyUserData = !string.IsNullOrWhiteSpace(this.LoadLicense().UserName);
                                    this.ValidateLicense(args);
                                }

                                break;
                        }

                        Log.Verbose(LogModule.LicenseService, $"Successfully fetched data for path {path}");
                    });
        }

        /// <summary>
        /// Every field is read from the stored record, with a full fetch only when nothing is
        /// stored. Product applies the Pro rules of GetProductFromLicense rather than the raw
        /// origin.
        /// </summary>
        public LicenseResponse GetLicense() // host API function
        {
            LicenseResponse result = new LicenseResponse { Response = EResponse.Success };
            try
            {
                var license = this.LoadLicense();
                result.Available = license.Available();
                result.Serial = license.Serial;
                result.Product = this.GetProductFromLicense(license);
                result.Expiration = license.ExpirationDate;
                result.Subscription = license.Subscription;
                result.IsBeta = license.IsBeta;
                result.Username = license.UserName;
                result.Email = license.Email;
                Log.Info(
                    LogModule.LicenseService,
                    string.Format(
                        @"GetLicense {0} {1} {2} {3} {4} {5} {6}",
                        result.Available,
                        result.Serial,
                        result.Product,
                        result.Expiration,
                        result.IsBeta,
                        result.Username,
                        result.Email),
                    false);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.LicenseService, "GetLicenseState: Unknown error: " + ex.Message);

                // Work with defaults
                result.Response = EResponse.Fail;
                result.Available = false;
                result.Product = LicenseProduct.LicenseTunerFree;
                result.Username = string.Empty;
            }

            return result;
        }

        public DefaultResponse ValidateLicense(ValidateLicenseArgs args)
        {
            // Only the fetch is serialized; a fetch started by LoadLicense's fallback does not
            // take this lock.
            lock (this._getLicenseLock)
            {
                this.GetLicenseFromBackend(args.OnlyUserData);
            }

            // Always Success, because GetLicenseFromBackend catches its own errors.
            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Must run for ACP changes to trigger fetches; Dispose undoes it.
        /// </summary>
        public DefaultResponse Init()
        {
            this.ChangeAcpNotificationRegistration(true);
            return new DefaultResponse { Response = EResponse.Success };
        }

        public DefaultResponse UpdateAmeStatus()
        {
            // Does not wait, unlike the calls made during fetches.
            this.UpdateAmeStatus(false);
            return new DefaultResponse { Response = EResponse.Success };
        }

        public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args)
        {
            // Defaults to Available, which is returned when no feature store is injected and when
            // the store answers with a value outside the three cases below.
            LicenseFeatureResponse result = new LicenseFeatureResponse
                                                {
                                                    Response = EResponse.Success,
                                                    Available =
                                                        LicenseFeatureAvailable
                                                        .LicenseFeatureAvailable
                                                };
            if (this._licenseFeatureStoreBackend == null)
            {
                Log.Error(
                    LogModule.LicenseService,
                    "GetFeature: No valid feature store to check " + args.Feature.ToString());
                return result;
            }

            // The product enum value is cast to int and used as the row key in the feature store,
            // so Pro and Free map to different rows.
            int productId = (int)this.GetProductFromLicense(this.LoadLicense());
            LicenseFeatureStoreEntry v = this._licenseFeatureStoreBackend.GetEntry(productId, args.Feature.ToString());
            Log.Verbose(
                LogModule.LicenseService,
                $"GetLicenseState: ProductId: {productId}, Feature: {args.Feature}, Entry: {v}");
            switch (v)
            {
                case LicenseFeatureStoreEntry.LicenseFeatureStoreEntryDeny:
                    result.Available = LicenseFeatureAvailable.LicenseFeatureNotAvailable;
                    break;
                case LicenseFeatureStoreEntry.LicenseFeatureStoreEntryAllow:
                    result.Available = LicenseFeatureAvailable.LicenseFeatureAvailable;
                    break;
                case LicenseFeatureStoreEntry.LicenseFeatureStoreEntryUndecided:
                    result.Available = LicenseFeatureAvailable.LicenseFeatureUndecided;
                    break;
            }

            return result;
        }

        public void Dispose()
        {
            this.ChangeAcpNotificationRegistration(false);
            // Unload mirrors the Load done when the backend was injected.
            if (this._licenseFeatureStoreBackend != null)
            {
                this._licenseFeatureStoreBackend.Unload();
            }
        }

        public DefaultResponse OpenConnect(ConnectSectionArgs args)
        {
            // Runs on a background task, so the Success returned below only means the request was
            // queued; failures appear only in the log.
            TaskFactory.Start(
                MethodBase.GetCurrentMethod().Name,
                () =>
                    {
                        if (args.Section == ConnectSection.Product)
                        {
                            // For the Product section, AME status is refreshed and waited on
                            // before Connect opens.
                            this.UpdateAmeStatus(true);
                        }

                        // The helper gets the current stored record, which may trigger a full
                        // fetch through LoadLicense.
                        LicenseHelper lHelper = new LicenseHelper(this.Container);
                        if (!lHelper.OpenConnect(args.Section, this.LoadLicense()))
                        {
                            Log.Error(LogModule.LicenseService, "Could not open Connect");
                        }
                    });

            return new DefaultResponse { Response = EResponse.Success };
        }

        public DefaultResponse ActivateLicense(LicenseActivateArgs args)
        {
            Log.Verbose(LogModule.LicenseService, string.Format("Forcing a license validation (delay: {0})", args.Delay));

            // In some cases a HTTP call to port 80 might occur before the ALD call to WFP during ESP install.
            // This might block the fw from registering new binaries
            TaskFactory.Start(
                MethodBase.GetCurrentMethod().Name,
                () =>
                    {
                        // Delay is in milliseconds, as passed to Thread.Sleep; zero or negative
                        // values start the fetch at once.
                        if (args.Delay > 0)
                        {
                            Thread.Sleep(args.Delay);
                        }

                        // Always a full fetch, routed through ValidateLicense so it takes the same
                        // lock as other validation requests.
                        ValidateLicenseArgs validateLicenseArgs = new ValidateLicenseArgs { OnlyUserData = false };
                        this.ValidateLicense(validateLicenseArgs);
                    });

            return new DefaultResponse { Response = EResponse.Success };
        }
    }
}
