/*
 * Supplies a partial IDataService: every data operation is left abstract for derived stores, and
 * only the AfterEntityAttached event is implemented here, with a lock-free subscription list.
 * Derived classes raise the event through SendEntityAttachedNotification, passing a sender and the
 * entity.
 */
namespace Dalrotia.SystemSpeedup.Infrastructure.Domain.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading;

    using Dalrotia.SystemSpeedup.Infrastructure.Common;

    public abstract class DataServiceBase : IDataService
    {
        /// <summary>
        /// Holds the combined subscriber list. Because delegates are immutable, add and remove put
        /// a new delegate in this field instead of changing the old one.
        /// </summary>
        private EntityAttachedEventHandler afterEntityAttached;

        public abstract void SaveChanges();

        public abstract IEnumerable<T> GetData<T>() where T : class, new();

        public event EntityAttachedEventHandler AfterEntityAttached
        {
            add
            {
                var handler = this.afterEntityAttached;
                var current = default(EntityAttachedEventHandler);
                // Repeats until CompareExchange finds the field still equal to the snapshot the
                // new delegate was built from. If another thread changed the field in the
                // meantime, the value returned becomes the next snapshot, so concurrent
                // subscriptions are not lost.
                do
                {
                    current = handler;
                    var newEvent = (EntityAttachedEventHandler)Delegate.Combine(current, value);
                    handler = Interlocked.CompareExchange(ref this.afterEntityAttached, newEvent, current);
                } while (handler != current);
            }

            remove
            {
                var handler = this.afterEntityAttached;
                var current = default(EntityAttachedEventHandler);
                do
                {
                    current = handler;
                    // Removing the last handler yields null, which the notification method treats
                    // as having no subscribers. Removing a handler that was never added leaves the
                    // list as it was.
                    var newEvent = (EntityAttachedEventHandler)Delegate.Remove(current, value);
                    handler = Interlocked.CompareExchange(ref this.afterEntityAttached, newEvent, current);
                } while (handler != current);
            }
        }

        public abstract void SetState<T>(T item, EntityState state) where T : class, new();

        public abstract EntityState GetState<T>(T item) where T : class, new();

        public abstract void RevertChanges(object item);

        public abstract void InsertBulk<T>(IEnumerable<object> pocos) where T : class, new();

        public abstract void ClearAll<T>() where T : class, new();

        public abstract void Reload<T>() where T : class, new();

        protected void SendEntityAttachedNotification(object sender, object entity)
        {
            if (this.afterEntityAttached != null)
            {
                this.afterEntityAttached(sender, entity);
            }
        }
    }
}
