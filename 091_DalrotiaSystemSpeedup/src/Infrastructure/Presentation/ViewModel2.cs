/*
 * Base view model that raises property-change notifications and caches commands by key. Update
 * passes a property name to PropertyChanged unless PropertyUpdateLock is non-zero. GetCommand
 * overloads wrap delegates in Prism commands, store the first command seen for each key and return
 * that cached instance on later calls. The Unity container is injected through the Container
 * property, which calls OnContainerSet for subclasses once a non-null container arrives. A
 * separate extension method refreshes CanExecute on a command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Infrastructure.Presentation
{
    public static class CommandExtensions
    {
        public static void UpdateCommand(this ICommand command)
        {
            // Prism DelegateCommandBase types are called directly. Other generic command types are
            // reached by reflection if they have a public RaiseCanExecuteChanged, and anything
            // else is left untouched.
            if (typeof(DelegateCommandBase).IsAssignableFrom(command.GetType()))
                ((DelegateCommandBase)command).RaiseCanExecuteChanged();
            else if (command.GetType().IsGenericType
                && command.GetType().GetMethod("RaiseCanExecuteChanged") != null)
                command.GetType().GetMethod("RaiseCanExecuteChanged").Invoke(command, null);
        }
    }

    public class ViewModel2 : INotifyPropertyChanged
    {
        #region Constants and enums
        /// <summary>
        /// Keyed by the string form of each command key.
        /// </summary>
        private readonly Dictionary<string, DelegateCommandBase> _commands = new Dictionary<string, DelegateCommandBase>();
        #endregion

        #region Fields
        private IUnityContainer _container;
        /// <summary>
        /// Notifications are suppressed while this is non-zero; subclasses raise and lower it
        /// themselves.
        /// </summary>
        protected int PropertyUpdateLock;
        #endregion

        #region Helpers
        private static string CheckCommandKey(object commandKey)
        {
            // Keys are compared by ToString, so a Guid and its text form select the same entry.
            if (commandKey == null || string.IsNullOrEmpty(commandKey.ToString()))
            {
                throw new ArgumentNullException("The command key is null or empty");
            }

            return commandKey.ToString();
        }

        protected virtual void OnContainerSet()
        {
        }

        protected virtual void Update(string propertyName)
        {
            Log.Spam(LogModule.UI, "Update prop: " + propertyName);

            if (PropertyChanged != null && PropertyUpdateLock == 0)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void Update()
        {
            // By the INotifyPropertyChanged convention, a null name signals that all properties
            // changed.
            Update(null);
        }

        public ICommand GetCommand(object commandKey, DelegateCommandBase command)
        {
            var tmpCommandKey = CheckCommandKey(commandKey);

            // Only the first command for a key is kept; a command passed with a later call for the
            // same key is discarded, delegates included.
            if (!_commands.ContainsKey(tmpCommandKey))
            {
                _commands.Add(tmpCommandKey, command);
            }

            return _commands[tmpCommandKey];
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
        #endregion

        #region methods

        public event PropertyChangedEventHandler PropertyChanged;

        [Dependency]
        public IUnityContainer Container
        {
            get
            {
                return _container;
            }

            set
            {
                _container = value;

                // Setting null stores it without calling the hook.
                if (_container != null)
                {
                    OnContainerSet();
                }
            }
        }

        public ICommand GetCommand(Action executeMethod)
        {
            // A fresh Guid per call means no reuse: each call creates and caches a new command.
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
            // Names not in the cache are ignored.
            if (_commands.ContainsKey(commandName))
            {
                _commands[commandName].RaiseCanExecuteChanged();
            }
        }
        #endregion
    }
}
