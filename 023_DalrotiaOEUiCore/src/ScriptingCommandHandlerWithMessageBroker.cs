/*
 * Connects a COM-visible script host to the message broker. Outgoing JSON messages are
 * deserialized into requests and dispatched on a private dispatcher thread. Responses and
 * subscription notifications come back through broker callbacks, are serialized to JSON, and are
 * handed to script callback objects that must be registered first. Each callback object is called
 * through reflection on its default dispatch member, with either one string argument or none.
 * Subscription ids returned by the broker are kept per resource location, so subscriptions can be
 * removed one at a time or all together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.UiCore
{
    [ComVisible(true)]
    public class ScriptingCommandHandlerWithMessageBroker : ScriptingCommandHandler, IScriptingCommandHandlerWithMessageBroker
    {
        /// <summary>
        /// Passing this name to InvokeMember calls the default member of a COM dispatch object,
        /// which is how a script function object passed in as a callback gets invoked.
        /// </summary>
        private const string DefaultMethodName = "[DispID=0]";
        private readonly IAcpMessageBroker acpMessageBroker;
        /// <summary>
        /// Built once in the constructor and passed to every DispatchRequest, so each response is
        /// routed back to the response callback.
        /// </summary>
        private readonly ResponseHandler responseMessageHandler;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Script callback objects. Each stays null until its Register method runs, and a later
        /// registration replaces the earlier one.
        /// </summary>
        private object responseMessageCallback;
        private object registeredMessageCallback;
        private object windowShownCallback;
        /// <summary>
        /// Maps ResourceLocation.ToString() to the subscription id the broker returned, with at
        /// most one entry for each host and path pair.
        /// </summary>
        private readonly Dictionary<string, string> subscribedResources = new Dictionary<string, string>();
        /// <summary>
        /// Each instance starts its own background dispatcher thread while its fields initialize,
        /// before the constructor body runs.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher dispatcher = CreateDispatcher();

        public event EventHandler UiLoaded;

        public ScriptingCommandHandlerWithMessageBroker(IUriHandler uriHandler, IAcpMessageBroker acpMessageBroker, IRegistryAccess registryAccess)
            : base(uriHandler, registryAccess)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.MethodName = DefaultMethodName;
            responseMessageHandler = ExecuteResponseMessageCallback;
            // With the default of true, SendMessage queues the broker call and returns at once
            // instead of blocking until dispatch returns.
            InvokeDispatcherAsyncronously = true;
        }

        /// <summary>
        /// Member name used by InvokeMember for every callback. It defaults to DefaultMethodName.
        /// </summary>
        internal string MethodName
        {
            get;
            set;
        }

        internal bool InvokeDispatcherAsyncronously
        {
            get;
            set;
        }

        #region IScriptingCommandHandlerWithMessageBroker interface

        /// <summary>
        /// Returns true once the request is handed to the dispatcher, not when a response arrives.
        /// The response reaches the script later through ExecuteResponseMessageCallback. If no
        /// response callback is registered, nothing is dispatched and false is returned.
        /// </summary>
        public bool SendMessage(string message)
        {
            logger.Value.Debug(string.Format("Sending message: {0}", message));
            if (responseMessageCallback == null)
            {
                logger.Value.Debug(string.Format("Sending message failed: {0} is null", "responseMessageCallback"));
                return false;
            }

            var acpMessage = AcpMessageSerializer.Instance.DeserializeFromJson(message);
            var acpRequest = new Request(acpMessage);

            // The broker call runs on the dispatcher thread in both modes, so it never runs on the
            // calling thread.
            Action action = () => { acpMessageBroker.DispatchRequest(acpRequest, responseMessageHandler); };

            if (InvokeDispatcherAsyncronously)
                dispatcher.BeginInvoke(action);
            else
                dispatcher.Invoke(action);

            return true;
        }

        /// <summary>
        /// Starts a background thread that captures its own Dispatcher, signals the event, then
        /// pumps messages with Dispatcher.Run. The caller waits on the event, so the returned
        /// dispatcher is never null. Because the thread is a background thread, it does not keep
        /// the process alive.
        /// </summary>
        private static System.Windows.Threading.Dispatcher CreateDispatcher()
        {
            System.Windows.Threading.Dispatcher dispatcher = null;
            var dispatcherReadyEvent = new ManualResetEvent(false);
            new Thread(() =>
            {
                dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                dispatcherReadyEvent.Set();
                System.Windows.Threading.Dispatcher.Run();
            }) { IsBackground = true }.Start();
            dispatcherReadyEvent.WaitOne();

            return dispatcher;
        }

        /// <summary>
        /// Returns false for an empty host or path, or when no notification callback is registered.
        /// A pair that is already stored returns true without creating a second broker
        /// subscription; for example, subscribing host "a" with path "/x" twice yields only one id.
        /// </summary>
        public bool SubscribeForResource(string host, string resourcePath)
        {
            if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(resourcePath))
            {
                logger.Value.Debug(string.Format("SubscribeResource(\"{0}\", \"{1}\") failed. Host or resource path is empty!", host, resourcePath));
                return false;
            }

            if (registeredMessageCallback == null)
            {
                logger.Value.Debug(string.Format("SubscribeResource(\"{0}\", \"{1}\") failed. The message callback was not set.", host, resourcePath));
                return false;
            }

            // The location's ToString() is the dictionary key, so subscribe and remove both build
            // it from the same host and path.
            var acpResouceLocation = new ResourceLocation { Host = host, Path = resourcePath };

            if (subscribedResources.ContainsKey(acpResouceLocation.ToString()))
            {
                logger.Value.Debug(string.Format("SubscribeResource(\"{0}\", \"{1}\") skipped. The resource is already registered. Try to unregister first.", host, resourcePath));
                return true;
            }

            logger.Value.Debug(string.Format("Subscribe message handler for host:\"{0}\", path:\"{1}\"", host, resourcePath));
            var id = acpMessageBroker.CreateSubscription(acpResouceLocation, ExecuteSubscribedMessageCallback);
            // A null id means the broker refused the subscription, and nothing is recorded.
            if (id == null)
            {
                logger.Value.Debug(string.Format("SubscribeResource(\"{0}\", \"{1}\") failed. The resource is already registered.", host, resourcePath));
                return false;
            }

            lock(subscribedResources)
                subscribedResources.Add(acpResouceLocation.ToString(), id);

            return true;
        }

        /// <summary>
        /// An empty argument returns false, but an unknown host and path returns true without
        /// calling the broker. The broker's result is not checked, and the entry is dropped either
        /// way.
        /// </summary>
        public bool RemoveSubscription(string host, string resourcePath)
        {
            if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(resourcePath))
            {
                logger.Value.Debug(string.Format("Remove subscription (\"{0}\", \"{1}\") failed. Host or resource path is empty!", host, resourcePath));
                return false;
            }

            var acpResouceLocation = new ResourceLocation { Host = host, Path = resourcePath };

            if (!subscribedResources.ContainsKey(acpResouceLocation.ToString()))
            {
               logger.Value.Debug(string.Format("Remove subscription (\"{0}\", \"{1}\") skipped. The resource is not registered.", host, resourcePath));
               return true;
            }

            logger.Value.Debug(string.Format("Remove subscription for host:\"{0}\", path:\"{1}\"", host, resourcePath));
            acpMessageBroker.RemoveSubscription(subscribedResources[acpResouceLocation.ToString()]);

            lock(subscribedResources)
                subscribedResources.Remove(acpResouceLocation.ToString());

            return true;
        }

        /// <summary>
        /// Removes each stored subscription from the broker and forgets only the ones the broker
        /// confirmed. Failed ones stay stored and are tried again by a later call. With no
        /// subscriptions, nothing is removed and the method returns true.
        /// </summary>
        public bool ClearSubscriptions()
        {
            var toDelete = new List<string>();
            lock(subscribedResources)
            {
                foreach (var resourcePath in subscribedResources)
                {
                    if (acpMessageBroker.RemoveSubscription(resourcePath.Value))
                        toDelete.Add(resourcePath.Key);
                }
            }

            foreach (var entry in toDelete)
                subscribedResources.Remove(entry);

            if (subscribedResources.Count != 0)
                logger.Value.Warn("Could not remove all subscriptions from acp message broker!");

            return subscribedResources.Count == 0;
        }

        public void RegisterSubscriptionCallback(object callback)
        {
            logger.Value.Debug("RegisterSubscriptionCallback called");
            registeredMessageCallback = callback;
        }

        public void RegisterSendMessageCallback(object callback)
        {
            logger.Value.Debug("RegisterSendMessageCallback called");
            responseMessageCallback = callback;
        }

        public void RegisterOnGuiOpenedCallback(object callback)
        {
            logger.Value.Debug("RegisterOnGuiOpenedCallback called");
            windowShownCallback = callback;
        }

        public string GetProductName()
        {
            return "Dalrotia Connect";
        }

        public string GetUserSid()
        {
            return SessionUtils.GetLoggedOnUserSid();
        }

        public void OnGuiLoadFinished()
        {
            UiLoaded.SafeInvoke(this,EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Passes the level string and message unchanged to the base class's LogMessage.
        /// </summary>
        public override void Log(string logLevel, string message)
        {
            LogMessage(logLevel, message);
        }

        /// <summary>
        /// Overrides the base handler. It runs the registered shown callback with no arguments and
        /// logs script errors as warnings instead of letting them propagate.
        /// </summary>
        internal override void GuiOpened(object sender, EventArgs e)
        {
            if (windowShownCallback != null)
            {
                try
                {
                    ExecuteCallback(windowShownCallback);
                }
                catch (Exception ex)
                {
                    logger.Value.Warn(string.Format("GuiOpened: Callback can not be executed by JavaScript: {0}", ex));
                }
            }
        }

        /// <summary>
        /// Response handler given to the broker. It serializes the response to JSON and passes it
        /// as the only argument to the send-message callback. Any exception from the script call is
        /// caught and logged here.
        /// </summary>
        private void ExecuteResponseMessageCallback(Response response)
        {
            if (response == null)
            {
                logger.Value.Warn("ExecuteResponseMessageCallback: response is null.");
                return;
            }

            try
            {
                ExecuteMessageCallback(response, responseMessageCallback);
            }
            catch (Exception ex)
            {
                logger.Value.Warn(String.Format("Response could not be passed to JavaScript: {0}", ex));
            }
        }

        /// <summary>
        /// Notification handler attached to every broker subscription. It delivers the JSON to the
        /// subscription callback in the same way.
        /// </summary>
        private void ExecuteSubscribedMessageCallback(Notification notification)
        {
            try
            {
                ExecuteMessageCallback(notification, registeredMessageCallback);
            }
            catch (Exception ex)
            {
                logger.Value.Warn(String.Format("Subscribed message could not be passed to JavaScript: {0}", ex));
            }
        }

        private void ExecuteMessageCallback(string message, object callback)
        {
            logger.Value.Debug(string.Format("ExecuteMessageCallback message: {0}", message));
            ExecuteCallback(callback, new object[] { message });
        }

        private void ExecuteCallback(object callback)
        {
            ExecuteCallback(callback, new object[0]);
        }

        /// <summary>
        /// Invokes the callback's public instance member named MethodName. Exceptions from that
        /// call propagate up to the callers, which each catch and log them.
        /// </summary>
        private void ExecuteCallback(object callback, object[] args)
        {
            callback.GetType().InvokeMember(MethodName, System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, callback, args);
        }

        private void ExecuteMessageCallback(Response response, object callback)
        {
            ExecuteMessageCallback(AcpMessageSerializer.Instance.SerializeToJson(response), callback);
        }

        private void ExecuteMessageCallback(Notification notification, object callback)
        {
            ExecuteMessageCallback(AcpMessageSerializer.Instance.SerializeToJson(notification), callback);
        }
    }
}
