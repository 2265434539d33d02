/*
 * Wraps a delegate so that holding the wrapper does not keep its target alive. When the delegate's
 * own target is the given target, only its MethodInfo is stored, and each read of Action binds a
 * new delegate to the weakly held object. Execute runs only while that reference is alive, so
 * after MarkForDeletion nothing runs.
 */
using System;
using System.Reflection;

namespace Dalrotia.Optimizer.UI.Common
{
    public class WeakAction
    {
        private readonly Action _action;
        private readonly MethodInfo _method;
        private WeakReference _reference;

        public WeakAction(object target, Action action)
        {
            _reference = new WeakReference(target);
            // A static method, or a closure whose Target is another object, fails this check and
            // is stored strongly, keeping whatever it captures alive.
            if (action != null && target != null && ReferenceEquals(action.Target, target)) _method = action.Method;
            else _action = action;
        }

        public Action Action
        {
            get
            {
                if (_method == null) return _action;
                var target = Target;
                // Yields null once the target has been collected or the reference dropped.
                return target == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), target, _method);
            }
        }
        public bool IsAlive { get { return _reference != null && _reference.IsAlive; } }
        public object Target { get { return _reference == null ? null : _reference.Target; } }

        public void Execute()
        {
            var action = Action;
            // A null target makes IsAlive false from the start, so even a strongly stored action
            // never runs.
            if (action != null && IsAlive) action();
        }

        public void MarkForDeletion()
        {
            _reference = null;
        }
    }

    public class WeakAction<T> : WeakAction, IExecuteWithObject
    {
        private readonly Action<T> _action;
        private readonly MethodInfo _method;

        /// <summary>
        /// Passing null to the base leaves its untyped delegate fields empty; the typed delegate
        /// lives here.
        /// </summary>
        public WeakAction(object target, Action<T> action) : base(target, null)
        {
            if (action != null && target != null && ReferenceEquals(action.Target, target)) _method = action.Method;
            else _action = action;
        }

        public new Action<T> Action
        {
            get
            {
                if (_method == null) return _action;
                var target = Target;
                return target == null ? null : (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), target, _method);
            }
        }
        /// <summary>
        /// Calls with default(T), so null for reference types or 0 for int.
        /// </summary>
        public new void Execute() { var action = Action; if (action != null && IsAlive) action(default(T)); }
        public void Execute(T parameter) { var action = Action; if (action != null && IsAlive) action(parameter); }
        public void ExecuteWithObject(object parameter)
        {
            // Throws InvalidCastException if the argument is not a T, and NullReferenceException
            // if it is null while T is a value type.
            var tmp = (T)parameter;
            Execute(tmp);
        }
    }
}
