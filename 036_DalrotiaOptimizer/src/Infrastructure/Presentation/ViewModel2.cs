/*
 * Base view model that raises property-change notifications and caches commands by key, so the
 * view gets one command instance per key. Unity injects the container through the Container
 * property, which then calls OnContainerSet for subclass setup. Commands are stored in a
 * dictionary keyed by the key's string form. UpdateCommand later looks up that same string to
 * refresh a command's CanExecute state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Infrastructure.Presentation
{
    public class ViewModel2 : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the first command registered for each key; later registrations under the same key
        /// never replace it.
        /// </summary>
        private readonly Dictionary<string, DelegateCommandBase> _commands = new Dictionary<string, DelegateCommandBase>();

        private IUnityContainer _container;
        /// <summary>
        /// While nonzero, Update raises no PropertyChanged events; subclasses can bump it to batch
        /// changes.
        /// </summary>
        protected int PropertyUpdateLock;

        [Dependency]
        public IUnityContainer Container
        {
            get
            {
                return _container;
            }
            set
            {
                // OnContainerSet runs only for a non-null value, so subclass setup can assume a
                // usable container.
                _container = value;
                if (_container != null)
                {
                    OnContainerSet();
                }
            }
        }

        private static string CheckCommandKey(object commandKey)
        {
            // Keys are compared by ToString(), so an enum value Save and the string "Save" map to
            // the same entry.
            if (commandKey == null || string.IsNullOrEmpty(commandKey.ToString()))
                throw (new ArgumentNullException("The command key is null or empty"));

            return commandKey.ToString();
        }

        protected virtual void OnContainerSet()
        {
        }

        protected virtual void Update(string propertyName)
        {
            Log.Spam(LogModule.ViewModel, "Update prop: " + propertyName);
            if (PropertyChanged != null && (PropertyUpdateLock == 0))
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void Update()
        {
            // A null property name tells bindings that every property may have changed.
            Update(null);
        }

        public ICommand GetCommand(object commandKey, DelegateCommandBase command)
        {
            string key = CheckCommandKey(commandKey);

            // If the key already exists, the passed-in command is dropped and the cached one is
            // returned.
            if (!_commands.ContainsKey(key))
                _commands.Add(key, command);

            return _commands[key];
        }

        public ICommand GetCommand(object commandKey, Action executeMethod)
        {
            return GetCommand(commandKey, new DelegateCommand(executeMethod));
        }

        public ICommand GetCommand(object commandKey, Action executeMethod, Func<bool> canExecuteMethod)
        {
            return GetCommand(commandKey, new DelegateCommand(executeMethod, canExecuteMethod));
        }

        public ICommand GetCommand<T>(object commandKey, Action<T> executeMethod)
        {
            return GetCommand(commandKey, new DelegateCommand<T>(executeMethod));
        }

        public ICommand GetCommand<T>(object commandKey, Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            return GetCommand(commandKey, new DelegateCommand<T>(executeMethod, canExecuteMethod));
        }

        public ICommand GetCommand(Action executeMethod)
        {
            // Each call uses a fresh Guid key, so it always registers and returns a new command.
            return GetCommand(Guid.NewGuid(), executeMethod);
        }

        public ICommand GetCommand<T>(Action<T> executeMethod)
        {
            return GetCommand(Guid.NewGuid(), executeMethod);
        }

        public ICommand GetCommand<T>(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            return GetCommand(Guid.NewGuid(), executeMethod, canExecuteMethod);
        }

        public void UpdateCommand(string commandName)
        {
            // Unknown names are ignored.
            if (_commands.ContainsKey(commandName))
                _commands[commandName].RaiseCanExecuteChanged();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
