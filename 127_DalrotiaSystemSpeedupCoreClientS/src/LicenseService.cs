/*
 * Client-side licence service that forwards licence queries and actions to the host and caches
 * feature availability locally. GetFeature answers from a per-feature cache once the host has
 * reported success for that feature. GetLicense empties that cache whenever the product the host
 * reports differs from the one last seen. Separately, a watcher on the session file license.inf
 * turns each change to that file into a LicenseValidated event. Dispose stops and releases the
 * watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    #pragma warning disable 1591
    internal class LicenseService: ClientBaseService, ILicenseServiceClient, IDisposable
    {
        private readonly SessionFileWatcher _licenseValidatedWatcher;
        public event LicenseValidatedEventHandler LicenseValidated;
        protected override Type HostServiceType { get { return typeof(ILicenseServiceHost); } }
        private LicenseProduct _cachedProduct = LicenseProduct.Free;

        private readonly Dictionary<LicenseFeature, LicenseFeatureAvailable> _featureCache = new Dictionary<LicenseFeature, LicenseFeatureAvailable>();

        /// <summary>
        /// Creates an empty license.inf in the session directory when it is missing and the
        /// directory passes IsActualPath, so the watcher has a file to observe. The watcher is
        /// attached only after that.
        /// </summary>
        public LicenseService(string hostServiceRegistrationName) : base(hostServiceRegistrationName)
        {
            var fileName = Path.Combine(UserModeHelper.FullSessionDir, "license.inf");
            if (!File.Exists(fileName) && FileSystemSecurityHelper.IsActualPath(UserModeHelper.FullSessionDir))
            {
                FileUtils.WriteAllTextToFile(fileName, string.Empty);
            }

            _licenseValidatedWatcher = new SessionFileWatcher("license.inf", OnLicenseValidated);
        }

        private void ClearFeatureCache()
        {
            lock (_featureCache) { _featureCache.Clear(); }
        }

        /// <summary>
        /// Ignores created, deleted and renamed events, and returns early when nobody is
        /// subscribed. A change is handed to TaskFactory.Start rather than raised inline in the
        /// watcher callback.
        /// </summary>
        private void OnLicenseValidated(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType != WatcherChangeTypes.Changed || LicenseValidated == null)
            {
                return;
            }

            Log.Verbose(LogModule.ServicesClient, "Received license validated event");
            TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () => LicenseValidated(this));
        }

        /// <summary>
        /// The cached product starts as Free, so a first response reporting Free keeps the cache. A
        /// switch to any other product clears every cached feature before the response is returned.
        /// </summary>
        public LicenseResponse GetLicense()
        {
            var response = SendRequest<LicenseResponse>(MethodInfo.GetCurrentMethod());
            if (response.Product != _cachedProduct)
            {
                _cachedProduct = response.Product;
                ClearFeatureCache();
            }
            return response;
        }

        /// <summary>
        /// The lock is released during the host request, so two callers can query the same feature
        /// at once; the second store then overwrites the entry rather than adding a duplicate key.
        /// Failed responses are returned without being cached, so the next call asks the host
        /// again.
        /// </summary>
        public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args)
        {
            lock (_featureCache)
            {
                if (_featureCache.ContainsKey(args.Feature))
                { return new LicenseFeatureResponse() { Available = _featureCache[args.Feature], Response = EResponse.Success }; }
            }

            var response = SendRequest<LicenseFeatureResponse>(args, MethodInfo.GetCurrentMethod());
            if(response.Response == EResponse.Success)
            {
                lock (_featureCache)
                {
                    if (_featureCache.ContainsKey(args.Feature))
                    {
                        _featureCache[args.Feature] = response.Available;
                    }
                    else
                    {
                        _featureCache.Add(args.Feature, response.Available);
                    }
                }
            }
            return response;
        }

        public DefaultResponse OpenConnect(ConnectSectionArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
        }

        public DefaultResponse ActivateLicense(LicenseActivateArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
        }

        public void Dispose()
        {
            _licenseValidatedWatcher.Stop();
            _licenseValidatedWatcher.Dispose();
        }

    }
}
