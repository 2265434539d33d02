// The StatusData-typed service-status members (IServiceStatusProvider) over this part's
// ServiceModel.Status-typed DeviceState/DeviceStateChanged.
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public abstract partial class BrowserExtensionConnector
    {
        /// <summary>
        /// Maps each handler a caller subscribed to the wrapper actually attached to
        /// DeviceStateChanged, so removal can detach that same wrapper delegate; all three
        /// connector classes share it through the base class.
        /// </summary>
        private readonly Dictionary<EventHandler<StatusChangedEventArgs<StatusData>>, EventHandler<StatusChangedEventArgs<ServiceModel.Status>>> stateHandlers =
            new Dictionary<EventHandler<StatusChangedEventArgs<StatusData>>, EventHandler<StatusChangedEventArgs<ServiceModel.Status>>>();

        protected StatusData DeviceStateData => new StatusData(DeviceState);

        protected void AddStateHandler(EventHandler<StatusChangedEventArgs<StatusData>> handler)
        {
            // The wrapper converts each ServiceModel.Status change into StatusData and passes the
            // original sender through.
            EventHandler<StatusChangedEventArgs<ServiceModel.Status>> inner = (s, e) => handler(s, new StatusChangedEventArgs<StatusData>(new StatusData(e.NewStatus)));
            lock (stateHandlers) stateHandlers[handler] = inner;
            DeviceStateChanged += inner;
        }

        protected void RemoveStateHandler(EventHandler<StatusChangedEventArgs<StatusData>> handler)
        {
            lock (stateHandlers)
            {
                // Removing a handler that was never added changes nothing: TryGetValue fails and
                // Remove does nothing.
                if (stateHandlers.TryGetValue(handler, out var inner)) DeviceStateChanged -= inner;
                stateHandlers.Remove(handler);
            }
        }
    }

    public partial class DalrotiaBrowserSafetyStatusConnector
    {
        /// <summary>
        /// A new StatusData is built from DeviceState on every read.
        /// </summary>
        StatusData IServiceStatusProvider.DeviceState => DeviceStateData;

        /// <summary>
        /// Explicit implementation: subscribers through IServiceStatusProvider get StatusData
        /// arguments via the wrappers, while the class's own DeviceStateChanged keeps its
        /// Status-typed arguments.
        /// </summary>
        event EventHandler<StatusChangedEventArgs<StatusData>> IServiceStatusProvider.DeviceStateChanged { add => AddStateHandler(value); remove => RemoveStateHandler(value); }
    }

    public partial class DalrotiaPasswordManagerStatusConnector
    {
        StatusData IServiceStatusProvider.DeviceState => DeviceStateData;

        event EventHandler<StatusChangedEventArgs<StatusData>> IServiceStatusProvider.DeviceStateChanged { add => AddStateHandler(value); remove => RemoveStateHandler(value); }
    }

    public partial class DalrotiaSafeSearchStatusConnector
    {
        StatusData IServiceStatusProvider.DeviceState => DeviceStateData;

        event EventHandler<StatusChangedEventArgs<StatusData>> IServiceStatusProvider.DeviceStateChanged { add => AddStateHandler(value); remove => RemoveStateHandler(value); }
    }
}
