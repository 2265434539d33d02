/*
 * Settings client that keeps a local cache of values in front of the host's settings service,
 * keyed by section name plus key name. Writes update the cache at once and are sent to the host on
 * a background task, after which ValueChanged is raised. Reads come from the cache unless the
 * caller asks to bypass it or the id has not been seen yet. ResetValues empties the cache after
 * the host resets.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    #pragma warning disable 1591
    internal class SettingsService : ClientBaseService, ISettingsServiceClient
    {
        public SettingsServiceRoot Root { get; set; }
        protected override Type HostServiceType { get { return typeof(ISettingsServiceHost); } }

        private readonly Dictionary<String, String> _cache = new Dictionary<String, String>();
        /// <summary>
        /// Signalled when no write is pending: SetValue resets it before sending and sets it after
        /// the host request and ValueChanged have finished.
        /// </summary>
        private readonly ManualResetEvent _readyToDisconnect = new ManualResetEvent(true);
        /// <summary>
        /// Ids that are never cached, so they are always read from the host. The single entry is
        /// section "UserInterface" with key "SilentMode".
        /// </summary>
        private static readonly List<string> CacheExclusions = new List<string>
        {
            "UserInterface" + "SilentMode"
        };

        public SettingsService(string hostServiceRegistrationName) : base(hostServiceRegistrationName) { }

        /// <summary>
        /// Callers must hold the _cache lock. Inserts or overwrites the entry, so a repeated id
        /// never adds a duplicate key.
        /// </summary>
        private void UpdateCache(String id, String value)
        {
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
            lock (_cache) { _cache.Clear(); }
        }

        /// <summary>
        /// Returns Success immediately, without waiting for or checking the host's reply.
        /// </summary>
        public DefaultResponse SetValue(SettingsSetArgs args)
        {
            var mb = MethodInfo.GetCurrentMethod();
            _readyToDisconnect.Reset();

            TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
            {
                SendRequest<DefaultResponse>(args, mb);
                if(ValueChanged != null) { ValueChanged(this, args); }
                _readyToDisconnect.Set();
            });

            lock (_cache)
            {
                UpdateCache(args.Section + args.Key, args.Value);
            }

            return new DefaultResponse() { Response = EResponse.Success };
        }

        public SettingsGetResponse GetValue(SettingsGetArgs args)
        {
            // Section and key are joined with no separator; for example, Section "A" and Key "B"
            // give the id "AB".
            var id = args.Section + args.Key;
            // IgnoreCache skips only the lookup; the fresh host value still replaces the cached
            // one below.
            if (!args.IgnoreCache)
            {
                lock (_cache)
                {
                    if (_cache.ContainsKey(id))
                    {
                        return new SettingsGetResponse() { Value = _cache[id], Response = EResponse.Success };
                    }
                }
            }

            var response = SendRequest<SettingsGetResponse>(args, MethodInfo.GetCurrentMethod());
            lock (_cache)
            {
                UpdateCache(id, response.Value);
            }

            return response;
        }

        public DefaultResponse ResetValues()
        {
            var response = SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
            ClearCache();
            return response;
        }

        public event SettingsValueChangedEventHandler ValueChanged;
    }
}
