/*
 * Base for view models, combining a named command cache, a key-value property table that raises
 * change notifications, and container injection. Commands are created once per key and reused.
 * Properties go through the indexer backed by an IIndexedExplicit table, and writes that change a
 * value raise PropertyChanged for all properties. Notifications are muted while PropertyUpdateLock
 * is non-zero. Setting the injected Container resolves the presentation service when registered,
 * then calls OnContainerSet for subclasses.
 */
namespace Dalrotia.GameBooster.Infrastructure.Presentation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Input;

    using Dalrotia.GameBooster.Core.CommonUtils;
    using Dalrotia.GameBooster.Infrastructure.Common;

    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Unity;

    /// <summary>
    /// Base class for viewmodels
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged, IIndexed, IIndexedDataProvider
    {
        /// <summary>
        /// Any non-zero value mutes Update, so changes made meanwhile send no notification; this
        /// class never changes it.
        /// </summary>
        protected int PropertyUpdateLock = 0;

        #region members

        /// <summary>
        /// Holds commands in a dictionary where the key is a name and the value is an ICommand;
        /// </summary>
        private Dictionary<string, DelegateCommandBase> m_commands = new Dictionary<string, DelegateCommandBase>(); // don't touch this; if you must create a new instance;
        private IIndexedExplicit m_indexedPropertiesProvider = new IndexedPropertiesTable();
        private IUnityContainer m_container;

        #endregion

        #region commands

        /// <summary>
        /// The first command stored under a key wins: later calls with the same key ignore the
        /// passed command and return the stored one, so handlers passed later have no effect.
        /// </summary>
        public ICommand GetCommand(object commandKey, DelegateCommandBase command)
        {
            string commandName = checkCommandKey(commandKey);
            if (!m_commands.ContainsKey(commandName))
            {
                m_commands.Add(commandName, command);
            }

            return m_commands[commandName];
        }

        private static string checkCommandKey(object commandKey)
        {
            // Null or empty text throws; keys are compared by their ToString text, so different
            // objects with the same text share one command.
            if (commandKey == null || string.IsNullOrEmpty(commandKey.ToString()))
            {
                throw new ArgumentNullException("Der Command-Name darf nicht null sein.");
            }
            return commandKey.ToString();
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

        /// <summary>
        /// A fresh Guid key per call means each call stores a new command that is never reused, and
        /// the cache grows by one entry each time.
        /// </summary>
        public ICommand GetCommand(Action executeMethod)
        {
            return GetCommand(Guid.NewGuid(), executeMethod);
        }

        public ICommand GetCommand<T>(Action<T> executeMethod)
        {
            return GetCommand<T>(Guid.NewGuid(), executeMethod);
        }

        public ICommand GetCommand<T>(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            return GetCommand<T>(Guid.NewGuid(), executeMethod, canExecuteMethod);
        }

        /// <summary>
        /// Unknown names are ignored silently.
        /// </summary>
        public void UpdateCommand(string commandName)
        {
            if (m_commands.ContainsKey(commandName))
            {
                m_commands[commandName].RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region methods

        protected virtual void OnContainerSet()
        {
        }

        protected enum _workflow
        {
            DataLoaded, // means that data was loaded
        }

        /// <summary>
        /// A null propertyName, as sent by Update(), tells WPF bindings that all properties
        /// changed.
        /// </summary>
        protected virtual void Update(string propertyName)
        {
            Log.Spam(LogModule.View, "Update prop: " + propertyName);
            if (this.PropertyChanged != null && this.PropertyUpdateLock == 0)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void Update()
        {
            Update((string)null);
        }

        #endregion

        #region IIndexed implementation

        public virtual object this[object key]
        {
            get
            {
                return ((IIndexed)IndexedTable)[key];
            }

            set
            {
                // SetValue reports whether the stored value matched; only real changes notify, and
                // then for every property since the key is not passed as a name.
                var ret = IndexedTable.SetValue(key, value);
                if (!ret.AreEqual)
                {
                    Update();
                }
            }
        }

        public IIndexedExplicit IndexedTable
        { 
            get
            {
                return m_indexedPropertiesProvider;
            }

            set
            {
                m_indexedPropertiesProvider = value;
            }
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region convenience methods

        /// <summary>
        /// Missing or null entries yield default(T), e.g. 0 for int; a stored value of another type
        /// throws InvalidCastException.
        /// </summary>
        protected T Get<T>(object key)
        {
            if (this[key] != null)
            {
                return (T)this[key];
            }
            return default(T);
        }

        #endregion

        #region container & injection

        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                m_container = value;
                if (m_container != null)
                {
                    m_container.Resolve<Func<IIndexedExplicit>>();
                    // Checked first so a view model whose container lacks this service keeps a
                    // null PresentationService instead of failing.
                    if (m_container.IsRegistered<IPresentationService>())
                    {
                        PresentationService = m_container.Resolve<IPresentationService>();
                    }

                    // Called only for a non-null container and after PresentationService is set,
                    // so overrides can use both.
                    OnContainerSet();
                }
            }

            get
            {
                return m_container;
            }
        }

        protected IPresentationService PresentationService { get; set; }

        #endregion
    }
}
