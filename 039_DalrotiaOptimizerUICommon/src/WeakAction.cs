using System;

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>
    /// The target is held weakly, so a registration alone does not keep it alive.
    /// </summary>
    public class WeakAction
    {
        private readonly Action _action;
        private WeakReference _reference;

        public WeakAction(object target, Action action)
        {
            _reference = new WeakReference(target);
            _action = action;
        }

        public Action Action { get { return _action; } }
        public bool IsAlive { get { return _reference != null && _reference.IsAlive; } }
        public object Target { get { return _reference == null ? null : _reference.Target; } }

        public void Execute()
        {
            if (_action != null && IsAlive) _action();
        }

        /// <summary>
        /// With the reference dropped, IsAlive is false and Execute does nothing.
        /// </summary>
        public void MarkForDeletion()
        {
            _reference = null;
        }
    }

    public class WeakAction<T> : WeakAction, IExecuteWithObject
    {
        private readonly Action<T> _action;

        /// <summary>
        /// The base gets a null action, so only the typed field ever runs.
        /// </summary>
        public WeakAction(object target, Action<T> action) : base(target, null) { _action = action; }
        public new Action<T> Action { get { return _action; } }
        /// <summary>
        /// Invokes with default(T), e.g. null for references or 0 for numbers.
        /// </summary>
        public new void Execute() { if (_action != null && IsAlive) _action(default(T)); }
        public void Execute(T parameter) { if (_action != null && IsAlive) _action(parameter); }
        public void ExecuteWithObject(object parameter)
        {
            // A wrong parameter type throws here before any call.
            var tmp = (T)parameter;
            Execute(tmp);
        }
    }
}
