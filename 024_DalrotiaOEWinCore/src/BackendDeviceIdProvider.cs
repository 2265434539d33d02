/*
 * Caches the backend device id and gives it to callers at once, or after the next successful
 * authentication when no valid token or id is available. Reading and caching happen under
 * cachedDeviceIdLock, and pending callbacks sit in a list under requestCallbacksLockObject. The
 * two locks are never held together, and callbacks run outside both. When authentication succeeds,
 * a thread-pool item re-reads the id, passes it to the queued callbacks, drops them, and raises
 * DeviceIdChanged if the id changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof (IBackendDeviceIdProvider))]
    public class BackendDeviceIdProvider : IBackendDeviceIdProvider
    {
        private readonly IBackendDeviceIdReader backendDeviceIdReader;
        private readonly IAcpOauthValidator acpOauthValidator;
        /// <summary>
        /// Null until the first successful read; GetDeviceId treats null or empty as no id.
        /// </summary>
        private string cachedDeviceId;

        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly object cachedDeviceIdLock = new object();
        private readonly object requestCallbacksLockObject = new object();
        private readonly List<RequestCallback> requestCallbacks = new List<RequestCallback>(); 

        public event EventHandler<EventArgs> DeviceIdChanged;

        [ImportingConstructor]
        public BackendDeviceIdProvider(IBackendDeviceIdReader backendDeviceIdReader, IAcpOauthValidator acpOauthValidator)
        {
            this.backendDeviceIdReader = backendDeviceIdReader;
            this.acpOauthValidator = acpOauthValidator;
            this.acpOauthValidator.AuthenticationChanged += OnAuthenticationChanged;

            try
            {
                // A failed read here is logged and swallowed, so construction still succeeds. The
                // changed flag is discarded, so no DeviceIdChanged is raised at startup.
                RefreshDeviceId();
            }
            catch (Exception ex)
            {
                logger.Value.Debug("Reading device id failed. " + ex.Message);
            }
        }

        private void OnAuthenticationChanged(object sender, AcpOAuthEventArgs acpOAuthEventArgs)
        {
            // A failed authentication leaves queued callbacks waiting for a later successful one.
            if (!acpOAuthEventArgs.IsAuthenticated)
                return;

            ThreadPool.QueueUserWorkItem(state =>
            {
                // Snapshot taken before the refresh; callbacks queued after this point stay
                // queued for the next refresh.
                var callbacks = GetRequestCallbacks();
                try
                {
                    bool deviceIdChanged;
                    var deviceId = RefreshDeviceId(out deviceIdChanged);

                    callbacks.ForEach(callback => callback.Success.Invoke(deviceId));

                    if (deviceIdChanged)
                        DeviceIdChanged.SafeInvoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    // Error may be null, hence the null-conditional call. Each snapshotted
                    // callback receives the same exception.
                    callbacks.ForEach(callback => callback.Error?.Invoke(ex));
                }
                finally
                {
                    lock (requestCallbacksLockObject)
                    {
                        // RequestCallback does not override Equals, so Contains matches by
                        // reference and removes exactly the snapshotted entries. This happens
                        // whether the refresh succeeded or failed.
                        requestCallbacks.RemoveAll(callbacks.Contains);
                    }
                }
            });
        }

        private string RefreshDeviceId(out bool deviceIdChanged)
        {
            lock (cachedDeviceIdLock)
            {
                // Throws instead of reading while authentication is pending. The background
                // refresh turns this into Error calls for the snapshotted callbacks, and the
                // constructor only logs it.
                if (acpOauthValidator.IsAuthenticationPending())
                {
                    throw new Exception("Authentication is pending, cannot refresh device id.");
                }

                var deviceId = backendDeviceIdReader.ReadDeviceId();
                // Strings compare by value, and the cache takes whatever the reader returned, even
                // null or empty. Example: with null cached, reading "A" sets the flag to true;
                // reading "A" again sets it to false.
                if (deviceId != cachedDeviceId)
                {
                    deviceIdChanged = true;
                    cachedDeviceId = deviceId;
                }
                else
                    deviceIdChanged = false;

                return cachedDeviceId;
            }
        }

        private void RefreshDeviceId()
        {
            bool deviceIdChanged;
            RefreshDeviceId(out deviceIdChanged);
        }

        private void ClearRequestCallbacks()
        {
            lock (requestCallbacksLockObject)
            {
                requestCallbacks.Clear();
            }
        }

        private List<RequestCallback> GetRequestCallbacks()
        {
            lock (requestCallbacksLockObject)
            {
                return requestCallbacks.ToList();
            }
        }

        /// <summary>
        /// Throws instead of returning null or empty, and never reads the backend itself.
        /// </summary>
        public string GetDeviceId()
        {
            lock (cachedDeviceIdLock)
            {
                if (!string.IsNullOrEmpty(cachedDeviceId))
                    return cachedDeviceId;

                throw new Exception("No valid token / device id available.");
            }
        }

        public void GetDeviceIdAsync(Action<string> successCallback, Action<Exception> errorCallback)
        {
            // Without a valid token the callback is queued even if an id is already cached. It
            // runs on the next successful authentication.
            if (!acpOauthValidator.HasValidToken())
            {
                logger.Value.Debug("No valid token / device id available. Queuing the reqest...");

                SafeRequestCallback(successCallback, errorCallback);
                return;
            }

            string deviceId;
            try
            {
                deviceId = GetDeviceId();
            }
            catch (Exception e)
            {
                logger.Value.Debug("Getting device id failed: " + e.Message + ". Queuing the reqest...");
                SafeRequestCallback(successCallback, errorCallback);
                return;
            }

            // Success runs synchronously on the caller's thread. If it throws, the exception is
            // logged and errorCallback is not called.
            try
            {
                successCallback.Invoke(deviceId);
            }
            catch (Exception e)
            {
                logger.Value.Error("Executing callback for getting device id failed: " + e.Message + ".");
            }
        }

        private void SafeRequestCallback(Action<string> successCallback, Action<Exception> errorCallback)
        {
            lock (requestCallbacksLockObject)
            {
                requestCallbacks.Add(new RequestCallback(successCallback, errorCallback));
            }
        }

        private class RequestCallback
        {
            public RequestCallback(Action<string> success, Action<Exception> error)
            {
                Success = success;
                Error = error;
            }

            public Action<string> Success { get; }
            public Action<Exception> Error { get; }
        }
    }
}
