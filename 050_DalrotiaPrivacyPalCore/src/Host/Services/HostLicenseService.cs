/*
 * Reads the stored license, refreshes it from the provider backend, persists it, and answers
 * product and feature queries from it. ValidateLicense runs a refresh under a lock. The refresh
 * saves the license to the store, mirrors expiration and paid/free state into the General registry
 * key, writes a timestamp file in the session directory and raises LicenseValidated. Once Init
 * subscribes to ACP notifications, changes to users, licenses or devices start a delayed
 * background revalidation. GetLicense and GetFeature reload the license on every call and derive
 * the product from it, so they see the state of the latest refresh. Dispose unsubscribes and
 * unloads the feature store.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Host.Acp;
using Dalrotia.PrivacyPal.Core.Host.Utilities;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Host.Services
{
	public class HostLicenseService : HostBaseService, ILicenseServiceHost
	{
		#region members

		/// <summary>
		/// The key is HKEY_LOCAL_MACHINE\Software\Dalrotia\PrivacyPal\General; other components read
		/// Expiration and LicenseState from it.
		/// </summary>
		private readonly string _generalRegKeyName = string.Format("HKEY_LOCAL_MACHINE\\Software\\Dalrotia\\{0}\\General", "PrivacyPal");

		/// <summary>
		/// Loaded as soon as it is injected through LicenseFeatureStoreBackendBackend and unloaded
		/// in Dispose; GetFeature treats null as "no feature store" and answers Disabled.
		/// </summary>
		private ILicenseFeatureStoreBackend _licenseFeatureStoreBackend;
	    private readonly object _getLicenseLock = new object();

		#endregion

		#region properties

		[Dependency]
		public IUnityContainer Container { get; set; }

		[Dependency]
		public ILicenseFeatureStoreBackend LicenseFeatureStoreBackendBackend
		{
			get { return this._licenseFeatureStoreBackend; }
			// Assigning a non-null backend loads it at once, so GetFeature can query entries
			// without a separate load step.
			set
			{
				this._licenseFeatureStoreBackend = value;

				if (this._licenseFeatureStoreBackend != null)
				{
					this._licenseFeatureStoreBackend.Load();
				}
			}
		}

		[Dependency]
		public ILicenseStoreBackend LicenseStoreBackend { get; set; }

		[Dependency]
		public ILicenseProviderBackend LicenseProviderBackend { get; set; }

		#endregion

		#region methods

		private LicenseStoreBackendData LoadLicense()
		{
			var license = new LicenseStoreBackendData();
			// The license is reset before the store fills it by ref, so GetLicense, GetFeature,
			// the ACP handler and the refresh each start from a cleared object.
			license.Clear();

			this.LicenseStoreBackend.Load(ref license);

			return license;
		}

		/// <summary>
		/// With writeGeneralDetailsOnly true, the store is left untouched and only the two General
		/// registry values are rewritten.
		/// </summary>
		private void SaveLicense(LicenseStoreBackendData license, bool writeGeneralDetailsOnly)
		{
			if (!writeGeneralDetailsOnly)
			{
				this.LicenseStoreBackend.Save(license);
			}

			// The hyphens are quoted as literals, so the value is always year-month-day with
			// zero-padded month and day.
			RegistryHelper.WriteString(this._generalRegKeyName, "Expiration", license.ExpirationDate.ToString("yyyy'-'MM'-'dd"));
			// Only the product type decides "paid" here; unlike GetProductFromLicense, expiry and
			// availability are not checked.
			RegistryHelper.WriteString(this._generalRegKeyName, "LicenseState", license.Product() == LicenseStoreBackendProduct.Pro ? "paid" : "free");
		}

		private void UpdateAmeStatus(bool wait)
		{
			Log.Verbose(LogModule.HostLicenseService, "Updating AME status");

			Log.Warning(LogModule.HostLicenseService, "AME updating is not yet implemented!");
		}

		private LicenseProduct GetProductFromLicense(LicenseStoreBackendData license)
		{
			try
			{
				// Advanced needs all four conditions: a non-null license, the Pro product,
				// Available() true and an expiration later than now; otherwise the result is Free.
				return license != null && license.Product() == LicenseStoreBackendProduct.Pro && license.Available() && license.ExpirationDate > DateTime.Now ? LicenseProduct.Advanced : LicenseProduct.Free;
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.HostLicenseService, "Unable to get product from license: " + ex.Message);
			}

			// Reached only when evaluating the license throws, so an unreadable license also
			// counts as Free.
			return LicenseProduct.Free;
		}

		private void NotifyLicenseValidated()
		{
			try
			{
				// Copying the delegate to a local stops a subscriber that unsubscribes between the
				// null check and the call from causing a null invocation.
				LicenseValidatedEventHandler handler = this.LicenseValidated;

				if (handler != null)
				{
					handler(this);
				}

				Log.Info(LogModule.HostLicenseService, "License validation is triggered, local subscribers = " + (handler != null), false);

				if (!Directory.Exists(UserModeHelper.FullSessionDir))
				{
					Directory.CreateDirectory(UserModeHelper.FullSessionDir);
				}

				// The file is overwritten with the local time as yyyyMMddHHmmss on every
				// validation. If a subscriber throws, the shared catch skips this write.
				File.WriteAllText(Path.Combine(UserModeHelper.FullSessionDir, "license.inf"), DateTime.Now.ToString("yyyyMMddHHmmss"));
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.HostLicenseService, "Cannot write license validated file: " + ex.Message);
			}
		}

		/// <summary>
		/// With onlyUserData false, license data is fetched and the expiry rules are applied. With
		/// true, only user data is fetched and the license is saved as returned.
		/// </summary>
		private void GetLicenseFromBackend(bool onlyUserData)
		{
			try
			{
				LicenseStoreBackendData license = this.LoadLicense();

				if (!onlyUserData)
				{
					// Captured before the fetch so a product change can be detected afterwards.
					LicenseStoreBackendProduct orgProduct = license.Product();

					int licenseDataStatus = this.LicenseProviderBackend.GetLicenseData(ref license);

					Log.Verbose(LogModule.HostLicenseService, "Validate: License fetch returned: " + licenseDataStatus);

                    // A status of -2 means no licenses were found, and MinValue marks the license
                    // as having no expiry. GetProductFromLicense then reports Free because
                    // MinValue is never later than now.
                    if (licenseDataStatus == -2)
                    {
                        Log.Verbose(LogModule.HostLicenseService, "Validate: No licenses found");
                        license.ExpirationDate = DateTime.MinValue;
                    }
                    
					// Saved here so the fetched data persists even when the orphan check below
					// clears the expiration.
					this.SaveLicense(license, false);

					if (license.ExpirationDate > DateTime.MinValue)
					{
						// if we haven't validated the server in the last 90 days, change the the expiration date from existing to none ensuring license is free
						if (license.LastCheckDate < DateTime.Now.AddMonths(-3))
						{
							Log.Verbose(LogModule.HostLicenseService, "Validate: Got an orphaned license");
							license.ExpirationDate = DateTime.MinValue;
							SaveLicense(license, false);
						}
					}

					// Rewrites the registry values so they match the final expiration after the
					// orphan check.
					this.SaveLicense(license, true);

					this.UpdateAmeStatus(true);

					this.NotifyLicenseValidated();

					// A product change is only logged; subscribers were already notified above
					// either way.
					if (license.Product() != orgProduct)
					{
						Log.Verbose(LogModule.HostLicenseService, "License validation returned changed product");
					}
				}
				else
				{
					int userDataStatus = this.LicenseProviderBackend.GetUserData(ref license);

					Log.Verbose(LogModule.HostLicenseService, "Validate: User fetch returned: " + userDataStatus);

					this.SaveLicense(license, false);

					this.NotifyLicenseValidated();
				}
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.HostLicenseService, "License validation failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Does nothing when no IAcpService is registered, so Init and Dispose still succeed
		/// without ACP.
		/// </summary>
		private void ChangeAcpNotificationRegistration(bool doRegister)
		{
			if (!Container.IsRegistered<IAcpService>())
			{
				return;
			}

			if (doRegister)
			{
				this.Container.Resolve<IAcpService>().SubscriptionNotification += this.OnAcpSubscriptionNotification;
			}
			else
			{
				this.Container.Resolve<IAcpService>().SubscriptionNotification -= this.OnAcpSubscriptionNotification;
			}
		}

		private void OnAcpSubscriptionNotification(object sender, string verb, string path)
		{
			Log.Verbose(LogModule.HostLicenseService, string.Format("Received ACP notification: {0} {1}", verb, path));

			// Runs on a background task so the notifying caller is not blocked. The 2000 ms sleep
			// delays the refresh that follows the notification.
			TaskFactory.Start(System.Reflection.MethodInfo.GetCurrentMethod().Name, () =>
			{
                Thread.Sleep(2000);

				// Paths and verbs are matched exactly and case-sensitively; other paths or verbs
				// trigger nothing.
				switch (path)
				{
					case "/v2/users":
					{
						if (verb == "post" || verb == "put")
						{
							// If the stored license already has a user name, only user data is
							// refreshed; an empty or whitespace name triggers a full license
							// fetch.
							bool onlyUserData = !string.IsNullOrWhiteSpace(LoadLicense().UserName);
							this.ValidateLicense(new ValidateLicenseArgs{OnlyUserData = onlyUserData});
						    
                        }
						break;
					}
					case "/v2/licenses":
					{
						if (verb == "post" || verb == "put")
						{
							this.ValidateLicense(new ValidateLicenseArgs{OnlyUserData = false});
						}
						break;
					}
					// Device changes react only to "put", unlike users and licenses, which also
					// react to "post".
					case "/v2/devices":
					{
						if (verb == "put")
						{
							bool onlyUserData = !string.IsNullOrWhiteSpace(LoadLicense().UserName);
							this.ValidateLicense(new ValidateLicenseArgs{OnlyUserData = onlyUserData});
						}
						break;
					}
				}
			});
		}

		#endregion

		#region events

		public event LicenseValidatedEventHandler LicenseValidated;

		#endregion

		#region ILicenseServiceHost implementation

		public LicenseResponse GetLicense()
		{
			// Starts as Done; the catch below switches it to Error and resets availability,
			// product and user name.
			var resp = new LicenseResponse { Response = EResponse.Done };

			try
			{
				LicenseStoreBackendData license = this.LoadLicense();

				resp.Available = license.Available();
				resp.Serial = license.Serial;
				// Reports the derived product, so an expired Pro license is returned as Free.
				resp.Product = this.GetProductFromLicense(license);
				resp.Expiration = license.ExpirationDate;
				resp.Subscription = license.Subscription;
				resp.IsBeta = license.IsBeta;
				resp.Username = license.UserName;
				resp.Email = license.Email;

				Log.Info(LogModule.HostLicenseService, string.Format("GetLicense {0} {1} {2} {3} {4} {5} {6}", resp.Available, resp.Serial, resp.Product, resp.Expiration, resp.IsBeta, resp.Username, resp.Email), false);
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.HostLicenseService, "GetLicenseState: Unknown error: " + ex.Message);

				resp.Response = EResponse.Error;
				resp.Available = false;
				resp.Product = LicenseProduct.Free;
				resp.Username = string.Empty;
			}

			return resp;
		}

		public DefaultResponse ValidateLicense(ValidateLicenseArgs args)
		{
			// Serialises refreshes from ACP tasks and direct callers. The result is always Done
			// because GetLicenseFromBackend logs its own failures instead of throwing.
			lock (_getLicenseLock)
			{
				this.GetLicenseFromBackend(args.OnlyUserData);
			}

			return new DefaultResponse { Response = EResponse.Done };
		}

		public DefaultResponse Init()
		{
			this.ChangeAcpNotificationRegistration(true);

			return new DefaultResponse { Response = EResponse.Done };
		}

		public DefaultResponse UpdateAmeStatus()
		{
			this.UpdateAmeStatus(false);

			return new DefaultResponse { Response = EResponse.Done };
		}

        public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args)
        {
            // Disabled is the default answer when there is no feature store or when the entry
            // matches none of the cases below.
            var resp = new LicenseFeatureResponse
            {
                Response = EResponse.Done,
                Available = LicenseFeatureAvailable.Disabled
            };

            if (this._licenseFeatureStoreBackend == null)
            {
                Log.Error(LogModule.HostLicenseService, "GetFeature: No valid feature store to check " + args.Feature);

                return resp;
            }

            // The feature is looked up by the integer value of the derived product plus the
            // feature's enum name, so an expired Pro license gets the Free entries.
            var productId = (int)GetProductFromLicense(LoadLicense());
            LicenseFeatureStoreEntry entry = this._licenseFeatureStoreBackend.GetEntry(productId, args.Feature.ToString());

            Log.Verbose(LogModule.HostLicenseService, string.Format("GetLicenseState: ProductId: {0}, Feature: {1}, Entry: {2}", productId, args.Feature, entry));

            switch (entry)
            {
                case LicenseFeatureStoreEntry.Enabled:
                    resp.Available = LicenseFeatureAvailable.Enabled;
                    break;
                case LicenseFeatureStoreEntry.Disabled:
                    resp.Available = LicenseFeatureAvailable.Disabled;
                    break;
                case LicenseFeatureStoreEntry.Hidden:
                    resp.Available = LicenseFeatureAvailable.Hidden;
                    break;
            }

            return resp;
        }

		/// <summary>
		/// Unsubscribes from ACP before unloading the feature store that was loaded when it was
		/// injected.
		/// </summary>
		public void Dispose()
		{
			this.ChangeAcpNotificationRegistration(false);
            
            if (this._licenseFeatureStoreBackend != null)
            {
                this._licenseFeatureStoreBackend.Unload();
            }
		}

		public DefaultResponse OpenConnect(ConnectSectionArgs args)
		{
			// The work runs in the background and the call returns Done immediately, so a failure
			// to open Connect shows up only in the log.
			TaskFactory.Start(System.Reflection.MethodInfo.GetCurrentMethod().Name, () =>
			{
				if (args.Section == ConnectSection.MyAccount)
				{
					this.UpdateAmeStatus(true);
				}

				var licenseHelper = new LicenseHelper(this.Container);

				if (!licenseHelper.OpenConnect(args.Section, this.LoadLicense()))
				{
					Log.Error(LogModule.HostLicenseService, "Could not open Connect");
				}
			});

			return new DefaultResponse { Response = EResponse.Done };
		}
		#endregion
	}
}
