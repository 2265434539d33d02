/*
 * Client-side proxy for licensing that caches per-feature availability and reports license
 * validation through a watched session file. GetLicense compares the returned product with the
 * cached one and empties the feature cache when it changes, so GetFeature answers from the cache
 * only while the product stays the same. The constructor makes sure license.inf exists before a
 * SessionFileWatcher is attached, and each Changed event on that file raises LicenseValidated.
 * Dispose stops and releases the watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Client
{
    internal class ClientLicenseService : ClientBaseService, ILicenseServiceClient, IDisposable
    {
        protected override Type HostServiceType
        {
            get
            {
                return typeof(ILicenseServiceHost);
            }
        }

        private readonly SessionFileWatcher _licenseValidatedWatcher;

        public ClientLicenseService()
        {
            var sessionFile = Path.Combine(UserModeHelper.FullSessionDir, "license.inf");
            if (!File.Exists(sessionFile))
            {
                // if file does not exist create so the watcher does not raise an exception
                File.WriteAllText(sessionFile, string.Empty);
            }

            _licenseValidatedWatcher = new SessionFileWatcher("license.inf", OnLicenseValidated);
        }

        /// <summary>
        /// Only Changed notifications count; any other change type on the file raises nothing.
        /// </summary>
        private void OnLicenseValidated(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType != WatcherChangeTypes.Changed) return;
            if (LicenseValidated != null) LicenseValidated(this);
        }

        /// <summary>
        /// Starts as None, so the first GetLicense that returns any other product clears the cache,
        /// which is still empty at that point.
        /// </summary>
        private LicenseProduct _cachedProduct = LicenseProduct.None;
        private readonly Dictionary<LicenseFeature, LicenseFeatureAvailable> _featureCache = new Dictionary<LicenseFeature, LicenseFeatureAvailable>();

        public LicenseResponse GetLicense()
        {
            var response = SendRequest<LicenseResponse>(MethodBase.GetCurrentMethod());

            if (response.Product != _cachedProduct)
            {
                _cachedProduct = response.Product;

                ClearFeatureCache();
            }

            return response;
        }

        private void ClearFeatureCache()
        {
            lock (_featureCache)
            {
                _featureCache.Clear();
            }
        }

        /// <summary>
        /// The lock is released during SendRequest, so other callers are not blocked by the
        /// request. Two threads missing the same feature may both query the host, and the later
        /// write simply overwrites the earlier one.
        /// </summary>
        public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args)
        {
            lock (_featureCache)
            {
                if (_featureCache.ContainsKey(args.Feature))
                {
                    return new LicenseFeatureResponse()
                    {
                        Available = _featureCache[args.Feature],
                        Response = EResponse.OK
                    };
                }
            }

            var response = SendRequest<LicenseFeatureResponse>(args, MethodBase.GetCurrentMethod());
            // Only OK responses are cached; a failed lookup is returned to the caller and asked
            // again on the next call.
            if (response.Response == EResponse.OK)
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
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse UpdateAmeStatus()
        {
            return this.SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public event LicenseValidatedEventHandler LicenseValidated;

        /// <summary>
        /// Only the watcher is released; the feature cache and event subscriptions stay as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            _licenseValidatedWatcher.Stop();
            _licenseValidatedWatcher.Dispose();
        }
    }
}
