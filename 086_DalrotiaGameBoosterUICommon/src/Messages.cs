/*
 * Defines message payloads and weak callbacks used between UI parts. RefreshSettingsMessage
 * carries a settings section name, and the combobox settings send it after a save. The two
 * upgrade-now messages carry a ShowUpgradeNowMessageOrigin. WeakAction and WeakAction<T> hold
 * their target through a WeakReference and run the callback only while that target is alive.
 * MarkForDeletion makes them inert.
 */
using Dalrotia.GameBooster.Core.Contracts;
namespace Dalrotia.GameBooster.UI.Common
{
    /// <summary>
    /// These strings match the section names that a settings parameter passes to
    /// RefreshSettingsMessage.
    /// </summary>
    public static class RefreshSettingsMessageName
    {
        public static string General = "General";
        public static string Boost = "Boost";
        public static string Restore = "Restore";
        public static string License = "License";
    }

    public class RefreshSettingsMessage
    {
        public string Name;

        public RefreshSettingsMessage() { }
        /// <param name="name">Section can be the following value: "General", "Boost", "Restore", "License"</param>
        public RefreshSettingsMessage(string name)
        {
            Name = name;
        }
    }

    public class ShowUpgradeNowMessage
    {
        /// <summary>
        /// The upgrade now page content to be displayed.
        /// </summary>
        public ShowUpgradeNowMessageOrigin Origin { get; set; }
    }

    public class UpgradeNowContentMessage
    {
        /// <summary>
        /// Whether to show the upgrade now page or not.
        /// </summary>
        public bool Show { get; set; } 

        /// <summary>
        /// The upgrade now page content to be displayed.
        /// </summary>
        public ShowUpgradeNowMessageOrigin Content { get; set; }
    }

    /// <summary>
    /// Keeps the target only weakly. The target can be garbage collected while a subscription still
    /// exists, and the callback then stops running.
    /// </summary>
    public class WeakAction
    {
        private readonly System.Action _action;
        private System.WeakReference _reference;
        public WeakAction(object target, System.Action action)
        {
            _reference = new System.WeakReference(target);
            _action = action;
        }

        public System.Action Action
        {
            get { return _action; }
        }

        public bool IsAlive
        {
            get
            {
                // After MarkForDeletion the reference is null, so the action counts as dead even
                // if the target still exists.
                if (_reference == null)
                {
                    return false;
                }
                return _reference.IsAlive;
            }
        }
        
        public object Target
        {
            get
            {
                if (_reference == null)
                {
                    return null;
                }

                return _reference.Target;
            }
        }

        /// <summary>
        /// Does nothing when there is no action or when the target is dead or marked for deletion.
        /// </summary>
        public void Execute()
        {
            if (_action != null
                && IsAlive)
            {
                _action();
            }
        }

        public void MarkForDeletion()
        {
            _reference = null;
        }
    }

    /// <summary>
    /// The base constructor receives a null action, so the base Action and Execute do nothing.
    /// Because these members hide rather than override, a caller holding the object as plain
    /// WeakAction gets those inert base members.
    /// </summary>
    public class WeakAction<T> : WeakAction, IExecuteWithObject
    {
        private readonly System.Action<T> _action;
        private readonly System.Reflection.MethodInfo _method;
        public WeakAction(object target, System.Action<T> action)
            : base(target, null)
        {
            // A method of the target itself is kept without the target, so the reference to it stays weak.
            if (action != null && target != null && ReferenceEquals(action.Target, target))
            {
                _method = action.Method;
            }
            else
            {
                _action = action;
            }
        }

        /// <summary>
        /// When only a MethodInfo is stored, a new delegate is built on each read against the live
        /// target. For example, a handler method of a collected view model yields null.
        /// </summary>
        public new System.Action<T> Action
        {
            get
            {
                if (_method == null)
                {
                    return _action;
                }
                var target = Target;
                return target == null ? null : (System.Action<T>)System.Delegate.CreateDelegate(typeof(System.Action<T>), target, _method);
            }
        }

        /// <summary>
        /// Runs the callback with default(T), for example 0 for int or null for a reference type.
        /// </summary>
        public new void Execute()
        {
            var action = Action;
            if (action != null
                && IsAlive)
            {
                action(default(T));
            }
        }

        public void Execute(T parameter)
        {
            var action = Action;
            if (action != null
                && IsAlive)
            {
                action(parameter);
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException when the parameter is not a T. A null parameter
        /// works only when T is a reference or nullable type.
        /// </summary>
        public void ExecuteWithObject(object parameter)
        {
            T tparm = (T)parameter;
            Execute(tparm);
        }
    }

    /// <summary>
    /// Carries a window message number together with its two parameter values.
    /// </summary>
    public class WindowMessage
    {
        public int Message { get; set; }
        public uint WParam { get; set; }
        public uint LParam { get; set; }
    }
}
