/*
 * Provides a base for view models that raise property-change notifications and keep commands
 * cached by key. Unity sets Container by property injection, and each non-null assignment calls
 * OnContainerSet, so subclasses can resolve services there. Update raises PropertyChanged only
 * while PropertyUpdateLock is zero. GetCommand stores the first command made for each key string,
 * and UpdateCommand later re-raises CanExecuteChanged for that key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Infrastructure.Presentation {
	public class ViewModel : INotifyPropertyChanged {

		public event PropertyChangedEventHandler PropertyChanged;

		private IUnityContainer _container;
		[Dependency]
		public IUnityContainer Container {
			get { return _container; }
			set {
				_container = value;
				// Assigning null stores it but skips the hook.
				if (_container != null) {
					OnContainerSet();
				}
			}
		}

		protected virtual void OnContainerSet() {}

		/// <summary>
		/// Any nonzero value suppresses every PropertyChanged raised through Update.
		/// </summary>
		protected int PropertyUpdateLock = 0;

		protected virtual void Update(string propertyName) {
			Log.Spam(LogModule.Dashboard, "Update prop: " + propertyName);
			if (PropertyChanged != null && PropertyUpdateLock == 0) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		protected virtual void Update() {
			// A null property name tells WPF bindings that all properties changed.
			Update(null);
		}

		private readonly Dictionary<string, DelegateCommandBase> _commands = new Dictionary<string, DelegateCommandBase>();

		/// <summary>
		/// The key is the object's ToString, so Guid keys and "Save" strings share one key space.
		/// </summary>
		private static string CheckCommandKey(object commandKey) {
			if (commandKey == null || string.IsNullOrEmpty(commandKey.ToString())) {
				throw new ArgumentNullException("The command key is null or empty");
			}
			return commandKey.ToString();
		}

		public ICommand GetCommand(object commandKey, DelegateCommandBase command) {
			var safeCommandKey = CheckCommandKey(commandKey);

			// When the key already exists, the newly built command is discarded and the cached one
			// returned, so later delegates never replace the first.
			if (!_commands.ContainsKey(safeCommandKey)) {
				_commands.Add(safeCommandKey, command);
			}

			return _commands[safeCommandKey];
		}

		public ICommand GetCommand(object commandKey, Action executeMethod) {
			return GetCommand(commandKey, new DelegateCommand(executeMethod));
		}

		public ICommand GetCommand(object commandKey, Action executeMethod, Func<bool> canExecuteMethod) {
			return GetCommand(commandKey, new DelegateCommand(executeMethod, canExecuteMethod));
		}

		public ICommand GetCommand<T>(object commandKey, Action<T> executeMethod) {
			return GetCommand(commandKey, new DelegateCommand<T>(executeMethod));
		}

		public ICommand GetCommand<T>(object commandKey, Action<T> executeMethod, Func<T, bool> canExecuteMethod) {
			return GetCommand(commandKey, new DelegateCommand<T>(executeMethod, canExecuteMethod));
		}

		public ICommand GetCommand(Action executeMethod) {
			// A fresh Guid each call never hits the cache, so each call adds an entry that
			// UpdateCommand cannot name.
			return GetCommand(Guid.NewGuid(), executeMethod);
		}

		public ICommand GetCommand<T>(Action<T> executeMethod) {
			return GetCommand(Guid.NewGuid(), executeMethod);
		}

		public ICommand GetCommand<T>(Action<T> executeMethod, Func<T, bool> canExecuteMethod) {
			return GetCommand(Guid.NewGuid(), executeMethod, canExecuteMethod);
		}

		public void UpdateCommand(string commandName) {
			// Unknown names are ignored rather than throwing.
			if (_commands.ContainsKey(commandName)) {
				_commands[commandName].RaiseCanExecuteChanged();
			}
		}
	}
}
