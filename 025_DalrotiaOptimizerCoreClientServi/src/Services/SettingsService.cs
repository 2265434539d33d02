/*
 * Client-side settings access backed by a local string cache, keyed by section and key joined
 * together. SetValue updates the cache at once and sends the write to the host on a background
 * task, raising ValueChanged after the send. GetValue answers from the cache unless told to ignore
 * it; otherwise it asks the host and caches the result. ResetValues asks the host to reset and
 * empties the whole cache. Keys in CacheExclusions are never stored, so reads of them always go to
 * the host.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Linq;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Communication.Interface;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    // can contain specific client side function
    class SettingsService : ClientBaseService, ISettingsServiceClient
    {
        #region Public properties

        public SettingsServiceRoot Root { get; set; }

        #endregion Public properties

        #region Protected properties

        protected override Type HostServiceType
        {
            get { return typeof (ISettingsServiceHost); }
        }

        #endregion Protected properties

        #region Public methods

        public DefaultResponse SetValue(SettingsSetArgs args)
        {
            // Captured on the calling thread because, inside the lambda, GetCurrentMethod would
            // return the lambda's method instead of SetValue.
            var mb = MethodInfo.GetCurrentMethod();

            // Unsignalled while the background send is in flight, and set again once it completes.
            _readyToDisconnect.Reset();

            TaskFactory.Start(MethodInfo.GetCurrentMethod().Name,
                () =>
                {
                    // The host's response is discarded, and ValueChanged fires whatever the host
                    // said.
                    SendRequest<DefaultResponse>(args, mb);

                    // notify mediator
                    if(ValueChanged!=null)
                    {
                        ValueChanged(this, args);
                    }

                    _readyToDisconnect.Set();
                },
                null);

            // update client side cache with new value
            lock (_cache)
            {
                // The cache is updated before the host write may finish, so an immediate GetValue
                // already returns the new value.
                UpdateCache(args.Section + args.Key, args.Value);
            }

            // return success
            return new DefaultResponse { Response = EResponse.Success };
        }

        //Order - first client side cache, then service side
        public SettingsGetResponse GetValue(SettingsGetArgs args)
        {
            // Plain concatenation, for example section "UserInterface" plus key "SilentMode" gives
            // "UserInterfaceSilentMode", which matches the exclusion list.
            var fullKey = args.Section + args.Key;

            // IgnoreCache forces a host read, and that result still refreshes the cache below.
            if (!args.IgnoreCache)
            {
                lock (_cache)
                {
                    if (_cache.ContainsKey(fullKey))
                    {
                        return new SettingsGetResponse { Value = _cache[fullKey], Response = EResponse.Success };
                    }
                }
            }

            var response = SendRequest<SettingsGetResponse>(args, MethodInfo.GetCurrentMethod());

            lock (_cache)
            {
                // The host's answer is written back so later reads hit the cache; excluded keys
                // are filtered out inside UpdateCache.
                UpdateCache(fullKey, response.Value);
            }

            return response;
        }

        public DefaultResponse ResetValues()
        {
            var response = SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
            // Cleared after the host reset so that every later read fetches the reset values from
            // the host.
            ClearCache();
            return response;
        }

        public event SettingsValueChangedEventHandler ValueChanged;

        #endregion Public methods

        #region Constructors

        public SettingsService(string hostServiceRegistrationName)
            : base(hostServiceRegistrationName)
        {
        }

        #endregion Constructors

        #region Private methods

        /// <summary>
        /// Callers must hold the _cache lock, since Dictionary is not thread-safe; both callers in
        /// this class take it.
        /// </summary>
        private void UpdateCache(string id, string value)
        {
            //Do not cache fields from exclusion list.
            if (CacheExclusions.Contains(id))
            {
                return;
            }

            if (_cache.ContainsKey(id))
            {
                _cache[id] = value;
            }
            else
            {
                _cache.Add(id, value);
            }            
        }

        private void ClearCache()
        {
            lock (_cache)
            {
                _cache.Clear();
            }
        }

        #endregion Private methods

        #region Private members

        private readonly Dictionary<string, string> _cache = new Dictionary<string, string>();
        /// <summary>
        /// Starts signalled, meaning no write is pending.
        /// </summary>
        private readonly ManualResetEvent _readyToDisconnect = new ManualResetEvent(true);

        #endregion Private members

        #region Consts

        //Any value you are trying to get using a key from this list will not be cached in UI process.
        readonly static List<string> CacheExclusions = new List<string>() { "UserInterface" + "SilentMode" };

        #endregion Consts
    }
}
