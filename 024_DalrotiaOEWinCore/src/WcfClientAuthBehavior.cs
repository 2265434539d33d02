/*
 * Endpoint behavior that, when applied to a client, creates a WcfClientAuthInterceptor and adds it
 * to the client runtime's message inspectors; the dispatch, binding and validation hooks do
 * nothing. Disposing the behavior disposes the interceptor it created.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// A behavior for adding the authentication capability on a client
    /// </summary>
    public class WcfClientAuthBehavior : IEndpointBehavior, IDisposable
    {
        /// <summary>
        /// Holds only the interceptor from the latest ApplyClientBehavior call; it stays null until
        /// then, and in that case Dispose has nothing to release.
        /// </summary>
        private WcfClientAuthInterceptor wcfClientAuthInterceptor;

        /// <inheritdoc cref="ApplyClientBehavior(ServiceEndpoint, ClientRuntime)"/>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            this.wcfClientAuthInterceptor = new WcfClientAuthInterceptor();
            clientRuntime.MessageInspectors.Add(this.wcfClientAuthInterceptor);
        }
        
        #region Not implemented methods.

        /// <inheritdoc cref="ApplyDispatchBehavior(ServiceEndpoint, EndpointDispatcher)"/>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        /// <inheritdoc cref="AddBindingParameters(ServiceEndpoint, System.ServiceModel.Channels.BindingParameterCollection)"/>
        public void AddBindingParameters(ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        /// <inheritdoc cref="Validate(ServiceEndpoint)"/>
        public void Validate(ServiceEndpoint endpoint)
        {
        }

        #endregion

        /// <summary>
        /// The interceptor is released only when disposing is true, that is, on an explicit Dispose
        /// call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.wcfClientAuthInterceptor != null)
                {
                    this.wcfClientAuthInterceptor.Dispose();
                }
            }
        }

        /// <inheritdoc cref="IDisposable"/>
        public void Dispose()
        {
            this.Dispose(true);
            // Suppresses finalization so that a finalizer in a derived type does not repeat
            // cleanup after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

    } // WcfClientAuthBehavior
}
