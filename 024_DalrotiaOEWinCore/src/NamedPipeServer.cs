/*
 * Keeps a pool of named-pipe listeners from the factory, with a set number of idle ones ready.
 * Start fills the list up to NumberOfListeners. Each PipeConnected event, after the optional
 * responseTime sleep, adds a listener if too few are free. Each ThreadFinished event drops the
 * sender from the list. Access to the shared list is guarded by locking on it.
 */
namespace Dalrotia.OE.WinCore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Dalrotia.Acp.Endpoints.NamedPipe;

    public class NamedPipeServer : IDisposable
    {
        private readonly INamedPipeListenerFactory listenerFactory;
        private readonly TimeSpan responseTime;
        private readonly List<INamedPipeListener> listeners = new List<INamedPipeListener>();

        /// <summary>No delay before topping the pool up after a connect.</summary>
        public NamedPipeServer(INamedPipeListenerFactory listenerFactory) : this(listenerFactory, TimeSpan.Zero)
        {
        }

        public NamedPipeServer(INamedPipeListenerFactory listenerFactory, TimeSpan responseTime)
        {
            this.responseTime = responseTime;
            this.listenerFactory = listenerFactory;

            NumberOfListeners = 1;
        }

        public int NumberOfListeners { get; set; }

        public void Start()
        {
            // The loop starts from the current list size, so a repeated Start adds only the
            // shortfall, and adds nothing if the list already holds enough.
            for (var i = listeners.Count; i < NumberOfListeners; i++)
            {
                AddNewListener();
            }
        }

        public void Close()
        {
            lock (listeners)
            {
                // ToList snapshots the idle listeners so they can be removed while iterating.
                // Listeners still serving a client are closed below but stay listed until
                // OnThreadFinished removes them.
                foreach (var newListener in listeners.Where((l) => l.IsAvailable).ToList())
                {
                    listeners.Remove(newListener);
                    newListener.Close();
                }

                foreach (var listener in listeners)
                {
                    listener.Close();
                }
            }
        }

        private void OnPipeConnected(object sender, EventArgs eventArgs)
        {
            if (responseTime > TimeSpan.Zero)
            {
                Thread.Sleep(responseTime);
            }
            var freeListeners = 0;
            lock (listeners)
            {
                freeListeners = listeners.Count(l => l.IsAvailable);
            }

            // Example: with NumberOfListeners 2 and two idle listeners, one connecting leaves 1
            // free, so one more is added. The count is taken under the lock, but the add happens
            // outside it.
            if (freeListeners < NumberOfListeners)
            {
                AddNewListener();
            }
        }

        private void OnThreadFinished(object sender, EventArgs eventArgs)
        {
            var listener = sender as INamedPipeListener;
            if (listener == null)
            {
                return;
            }

            RemoveListener(listener);
        }

        private void AddNewListener()
        {
            var listener = listenerFactory.CreateListener(true);
            // Handlers are attached before Start so that events the running listener raises reach
            // this server.
            listener.PipeConnected += OnPipeConnected;
            listener.ThreadFinished += OnThreadFinished;
            listener.Start();

            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        private void RemoveListener(INamedPipeListener listener)
        {
            lock (listeners)
            {
                listeners.Remove(listener);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            Close();
        }
    }
}
