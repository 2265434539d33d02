/*
 * Watches OAuth authentication changes and clears cached backend data when a new access token
 * belongs to a different device, user or anonymous state than the remembered one. The token held
 * by the token provider at construction seeds the remembered token. AuthenticationChanging filters
 * the events, and ProcessOauthToken decodes the new and remembered tokens as JWTs and compares
 * their payloads. On a mismatch, ClearDeviceRelatedCacheEntries wipes each listed location from
 * the simple cache and the smart cache, then runs every imported remote-resource invalidator.
 * Failures while clearing a single location are caught and logged, so the remaining locations are
 * still processed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.Acp;
using Dalrotia.Acp.Caching;
using Dalrotia.Acp.Caching.SmartCache;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;
using Catch = Dalrotia.OE.WinCore.Catch;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IOauthFlowInterceptor))]
    public class AcpOauthCacheInvalidator : IOauthFlowInterceptor
    {
        private readonly ICache cache;
        private readonly ISmartCacheFactory smartCacheFactory;
        private readonly IEnumerable<IRemoteResourceCacheInvalidator> remoteResourceCacheInvalidators;
        private readonly IEnumerable<ResourceLocation> resourcesToClear;
        /// <summary>
        /// Token whose identity is the current baseline. It is replaced only when it is empty or
        /// when the identity changes, so a refreshed token with the same identity is never stored
        /// and later tokens are still compared against this one.
        /// </summary>
        private string currentAccessToken;

        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger =
            new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public AcpOauthCacheInvalidator(
            ITokenProvider tokenProvider,
            ICache cache,
            ISmartCacheFactory smartCacheFactory,
            [ImportMany] IEnumerable<IRemoteResourceCacheInvalidator> remoteResourceCacheInvalidators)
        {
            this.cache = cache;
            this.smartCacheFactory = smartCacheFactory;
            this.remoteResourceCacheInvalidators = remoteResourceCacheInvalidators;

            currentAccessToken = tokenProvider.OauthAccessToken;

            // Backend paths whose cached contents depend on the signed-in device or user; each one
            // is cleared in both caches when the identity changes.
            resourcesToClear = new[]
            {
                new ResourceLocation("backend", "/v2/app-instances"),
                new ResourceLocation("backend", "/v2/device-licenses"),
                new ResourceLocation("backend", "/v2/licenses"),
                new ResourceLocation("backend", "/v2/users"),
                new ResourceLocation("backend", "/v2/my-device"),
            };
        }

        public void AuthenticationChanging(AcpOAuthEventArgs e)
        {
            // Unauthenticated events and events without an access token are ignored and leave the
            // remembered token as it is.
            if (e.IsAuthenticated != true || e.AcpOAuthToken?.AccessToken == null)
            {
                return;
            }

            ProcessOauthToken(e.AcpOAuthToken.AccessToken);
        }

        private void ProcessOauthToken(string accessToken)
        {
            var newToken = GetJsonWebTokenFromToken(accessToken);

            // A new token that cannot be parsed is ignored: nothing is cleared and the baseline is
            // kept.
            if (newToken == null)
            {
                return;
            }

            // With no baseline there is nothing to compare against, so the first usable token is
            // adopted without clearing anything.
            if (string.IsNullOrEmpty(currentAccessToken))
            {
                currentAccessToken = accessToken;
                return;
            }

            var oldToken = GetJsonWebTokenFromToken(currentAccessToken);

            // An unparseable baseline is treated as an identity change. For example, if the device
            // and user ids are equal but Anonymous goes from true to false, the caches are cleared
            // and the new token becomes the baseline.
            if (oldToken == null
                || newToken.Payload.DeviceId != oldToken.Payload.DeviceId
                || newToken.Payload.UserId != oldToken.Payload.UserId
                || newToken.Payload.Anonymous != oldToken.Payload.Anonymous)
            {
                ClearDeviceRelatedCacheEntries();
                currentAccessToken = accessToken;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the JWT constructor rejects the string with an
        /// ArgumentException. Any other exception type reaches the caller.
        /// </summary>
        private JsonWebToken<JwtPayloadData> GetJsonWebTokenFromToken(string token)
        {
            try
            {
                return new JsonWebToken<JwtPayloadData>(token);
            }
            catch (ArgumentException ex)
            {
                logger.Value.Warn("Could not create JSON token. " + ex);
                return null;
            }
        }

        private void ClearDeviceRelatedCacheEntries()
        {
            logger.Value.Info("Clearing cache...");

            foreach (var resourceLocation in resourcesToClear)
            {
                ClearSimpleCache(resourceLocation);
                ClearSmartCache(resourceLocation);
            }

            // Each invalidator's Invalidate is handed to Catch.All rather than being called
            // directly.
            remoteResourceCacheInvalidators.ToList()
                .ForEach(i => Catch.All(i.Invalidate));
        }

        private void ClearSimpleCache(ResourceLocation resourceLocation)
        {
            try
            {
                logger.Value.Debug($"Clearing simple cache for {resourceLocation}");

                cache.Clear(resourceLocation);
            }
            catch (Exception ex)
            {
                logger.Value.Warn($"Clearing simple cache failed for {resourceLocation}. Reason: {ex}");
            }
        }

        private void ClearSmartCache(ResourceLocation resourceLocation)
        {
            try
            {
                logger.Value.Debug($"Clearing smart cache for {resourceLocation}");

                smartCacheFactory
                    .GetByPath(resourceLocation.Host, resourceLocation.Path)
                    .Clear();
            }
            catch (Exception ex)
            {
                logger.Value.Warn($"Clearing smart cache failed for {resourceLocation}. Reason: {ex}");
            }
        }
    }
}
