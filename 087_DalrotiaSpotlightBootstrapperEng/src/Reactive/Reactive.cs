// The first commit's Bootstrapper.Reactive (own small observable, subjects and disposables) is missing.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dalrotia.Spotlight.Bootstrapper.Reactive
{
    /// <summary>
    /// These interfaces are distinct from System.IObserver and System.IObservable. Code in this
    /// namespace and the ones below it resolves to these ones.
    /// </summary>
    public interface IObserver<in T>
    {
        void OnNext(T value);
        void OnError(Exception error);
        void OnCompleted();
    }

    public interface IObservable<out T>
    {
        IDisposable Subscribe(IObserver<T> observer);
    }

    public static class ObservableExtensions
    {
        /// <summary>
        /// Each handler is optional. A null handler makes that notification a no-op, so without
        /// onError, errors are silently dropped.
        /// </summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError = null, Action onCompleted = null) =>
            source.Subscribe(new Observer<T>(onNext, onError, onCompleted));

        /// <summary>
        /// This overload passes no error handler, so OnError reaches the observer and is ignored.
        /// </summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) =>
            source.Subscribe(new Observer<T>(onNext, null, onCompleted));

        private sealed class Observer<T> : IObserver<T>
        {
            private readonly Action<T> _onNext;
            private readonly Action<Exception> _onError;
            private readonly Action _onCompleted;

            public Observer(Action<T> onNext, Action<Exception> onError, Action onCompleted)
            {
                _onNext = onNext;
                _onError = onError;
                _onCompleted = onCompleted;
            }

            public void OnNext(T value) => _onNext?.Invoke(value);
            public void OnError(Exception error) => _onError?.Invoke(error);
            public void OnCompleted() => _onCompleted?.Invoke();
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Reactive.Disposables
{
    public static class Disposable
    {
        public static IDisposable Create(Action dispose) => new ActionDisposable(dispose);

        private sealed class ActionDisposable : IDisposable
        {
            private Action _dispose;

            public ActionDisposable(Action dispose) { _dispose = dispose; }

            /// <summary>
            /// Interlocked.Exchange clears the action before running it. The action therefore runs
            /// at most once, even when Dispose is called repeatedly or from several threads at the
            /// same time.
            /// </summary>
            public void Dispose() => Interlocked.Exchange(ref _dispose, null)?.Invoke();
        }
    }

    /// <summary>Holds one disposable; assigning another disposes the previous one.</summary>
    public sealed class SerialDisposable : IDisposable
    {
        private IDisposable _current;
        private bool _disposed;

        public IDisposable Disposable
        {
            get => _current;
            // The replaced disposable is disposed outside the lock, so its Dispose cannot block
            // other assignments. Once this holder is disposed, any newly assigned value is
            // disposed at once and not kept.
            set
            {
                IDisposable previous;
                lock (this)
                {
                    if (_disposed)
                        previous = value;
                    else
                    {
                        previous = _current;
                        _current = value;
                    }
                }
                previous?.Dispose();
            }
        }

        /// <summary>
        /// A second Dispose finds _current null and does nothing, and later assignments are
        /// disposed on arrival.
        /// </summary>
        public void Dispose()
        {
            IDisposable current;
            lock (this)
            {
                _disposed = true;
                current = _current;
                _current = null;
            }
            current?.Dispose();
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Reactive.Subjects
{
    /// <summary>
    /// Observers get no terminal state, so OnNext after OnCompleted or OnError still reaches every
    /// current subscriber.
    /// </summary>
    public class Subject<T> : IObservable<T>, IObserver<T>
    {
        private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();

        public virtual IDisposable Subscribe(IObserver<T> observer)
        {
            lock (_observers) _observers.Add(observer);
            // Because the disposable runs once, each subscription removes at most one entry. An
            // observer subscribed twice stays subscribed once after one disposal.
            return Disposables.Disposable.Create(() => { lock (_observers) _observers.Remove(observer); });
        }

        /// <summary>
        /// Notifications iterate a copy of the list, so observers may subscribe or unsubscribe from
        /// inside a callback. One added during a notification does not get that value.
        /// </summary>
        private IObserver<T>[] Observers { get { lock (_observers) return _observers.ToArray(); } }

        public virtual void OnNext(T value) { foreach (var o in Observers) o.OnNext(value); }
        public void OnError(Exception error) { foreach (var o in Observers) o.OnError(error); }
        public void OnCompleted() { foreach (var o in Observers) o.OnCompleted(); }
    }

    /// <summary>A subject that keeps its latest value and hands it to each new subscriber first.</summary>
    public class BehaviorSubject<T> : Subject<T>
    {
        public BehaviorSubject(T value) { Value = value; }

        public T Value { get; private set; }

        /// <summary>
        /// The observer is added before the current Value is pushed to it, so it receives that
        /// value first and all later ones.
        /// </summary>
        public override IDisposable Subscribe(IObserver<T> observer)
        {
            var subscription = base.Subscribe(observer);
            observer.OnNext(Value);
            return subscription;
        }

        public override void OnNext(T value)
        {
            // Value is updated before the fan-out, so anyone subscribing during or after the
            // fan-out starts from the new value.
            Value = value;
            base.OnNext(value);
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Reactive.Linq
{
    public static class Observable
    {
        /// <summary>An observable whose subscribe runs <paramref name="subscribe"/> for each observer.</summary>
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => new AnonymousObservable<T>(subscribe);

        private sealed class AnonymousObservable<T> : IObservable<T>
        {
            private readonly Func<IObserver<T>, IDisposable> _subscribe;

            public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { _subscribe = subscribe; }

            /// <summary>
            /// Every Subscribe call runs the function again, and the disposable it returns is the
            /// one the caller uses to unsubscribe.
            /// </summary>
            public IDisposable Subscribe(IObserver<T> observer) => _subscribe(observer);
        }
    }
}
