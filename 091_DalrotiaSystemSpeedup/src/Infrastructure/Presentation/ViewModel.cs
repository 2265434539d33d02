/*
 * Base view model that caches commands by key, stores bound values in a replaceable indexed table,
 * and raises change notifications. A value written through the indexer goes to
 * IndexedTable.SetValue, and only a real change calls Update() for every property. Update is
 * silenced while PropertyUpdateLock is nonzero. When Unity injects the container, the setter
 * resolves any registered presentation and resource services and then calls OnContainerSet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Threading;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;

using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;

namespace Dalrotia.SystemSpeedup.Infrastructure.Presentation
{
	public abstract class ViewModel : INotifyPropertyChanged, IIndexed, IIndexedDataProvider
	{
		#region Fields

		/// <summary>
		/// Keyed by the string form of the caller's key. The first command stored under a key stays
		/// for the life of the view model.
		/// </summary>
		private Dictionary<string, DelegateCommandBase> m_commands = new Dictionary<string, DelegateCommandBase>();

		private IIndexedExplicit  m_indexedPropertiesProvider = new IndexedPropertiesTable();

		/// <summary>
		/// Update raises PropertyChanged only while this is zero. Subclasses set it nonzero to
		/// suppress notifications during batch changes.
		/// </summary>
		protected int PropertyUpdateLock;

		private PropertyChangedEventHandler m_propertyChangedHandler;

		private IUnityContainer m_container;

		#endregion

		#region Methods

		#region commands

		/// <summary>
		/// A repeated key returns the stored command and discards the one passed in. For example,
		/// GetCommand("Save", a) then GetCommand("Save", b) both return the command wrapping a, so
		/// b never runs.
		/// </summary>
		public ICommand GetCommand( object commandKey, DelegateCommandBase command )
		{
			string key = checkCommandKey( commandKey );
		    if ( !m_commands.ContainsKey( key ) )
			{
				m_commands.Add( key, command );
			}

			return m_commands[key];
		}

		private static string checkCommandKey( object commandKey )
		{
			// A null key or a key whose ToString() is empty is rejected before it reaches the
			// dictionary.
			if ( ( commandKey == null ) || ( string.IsNullOrEmpty( commandKey.ToString() ) ) )
			{
				var ex = new ArgumentNullException( "Der Command-Name darf nicht null sein." );
				throw ex;
			}

			return commandKey.ToString();
		}

		public ICommand GetCommand( object commandKey, Action executeMethod )
		{
			return GetCommand( commandKey, new DelegateCommand( executeMethod ) );
		}
		public ICommand GetCommand( object commandKey, Action executeMethod, Func<bool> canExecuteMethod )
		{
			return GetCommand( commandKey, new DelegateCommand( executeMethod, canExecuteMethod ) );
		}
		public ICommand GetCommand<T>( object commandKey, Action<T> executeMethod )
		{
			return GetCommand( commandKey, new DelegateCommand<T>( executeMethod ) );
		}
		public ICommand GetCommand<T>( object commandKey, Action<T> executeMethod, Func<T, bool> canExecuteMethod )
		{
			return GetCommand( commandKey, new DelegateCommand<T>( executeMethod, canExecuteMethod ) );
		}

		/// <summary>
		/// Each call gets a fresh Guid key, so every call registers a new command. The caller must
		/// keep the returned command to reuse it.
		/// </summary>
		public ICommand GetCommand( Action executeMethod )
		{
			return GetCommand( Guid.NewGuid(), executeMethod );
		}

		public ICommand GetCommand<T>( Action<T> executeMethod )
		{
			return GetCommand( Guid.NewGuid(), executeMethod );
		}

		public ICommand GetCommand<T>( Action<T> executeMethod, Func<T, bool> canExecuteMethod )
		{
			return GetCommand( Guid.NewGuid(), executeMethod, canExecuteMethod );
		}

		/// <summary>
		/// The name must equal the ToString() of the key used in GetCommand. An unknown name is
		/// ignored rather than raising an error.
		/// </summary>
		public void UpdateCommand( string commandName )
		{
			if ( m_commands.ContainsKey( commandName ) )
			{
				m_commands[commandName].RaiseCanExecuteChanged();
			}
		}

		#endregion commands

		protected virtual void OnContainerSet()
		{
			// can be overriden by child
		}

		protected virtual void Update( string propertyName  )
		{
			Log.Spam(LogModule.View, "Update prop: " + propertyName);

			if (m_propertyChangedHandler != null && PropertyUpdateLock == 0)
			{
				m_propertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		protected virtual void Update()
		{
			// Under INotifyPropertyChanged, a null property name tells listeners that all
			// properties may have changed.
			Update( null );
		}

		#endregion

		#region Properties

		public virtual object this[object key]
		{
			get
			{
				return IndexedTable[key];
			}

			set
			{
				var container = IndexedTable.SetValue( key, value );

				// SetValue reports whether the new value equals the stored one, so rewriting the
				// same value raises nothing.
				if (!container.AreEqual)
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
				// Swapping the table raises no notification, so bindings keep showing old values
				// until the next Update.
				m_indexedPropertiesProvider = value;
			}
		}

		#endregion

		#region Events

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Lock-free subscribe: the loop retries until the field still holds the delegate
				// read before combining. This keeps a concurrent add or remove from being lost.
				PropertyChangedEventHandler current = m_propertyChangedHandler;
				PropertyChangedEventHandler previous;
				do
				{
					previous = current;
					PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine( previous, value );
					current = Interlocked.CompareExchange( ref m_propertyChangedHandler, combined, previous );
				}
				while ( current != previous );
			}
			remove
			{
				// Same compare-exchange retry as add, applied to removal.
				PropertyChangedEventHandler current = m_propertyChangedHandler;
				PropertyChangedEventHandler previous;
				do
				{
					previous = current;
					PropertyChangedEventHandler reduced = (PropertyChangedEventHandler)Delegate.Remove( previous, value );
					current = Interlocked.CompareExchange( ref m_propertyChangedHandler, reduced, previous );
				}
				while ( current != previous );
			}
		}

		#endregion

		protected ViewModel()
		{

		}

		protected T Get<T>( object key )
		{
			// A null stored value yields default(T). A stored value of another type makes the cast
			// throw InvalidCastException.
			if ( this[key] != null )
			{
				return (T)this[key];
			}
			return default(T);
		}

		protected enum _workflow
		{
			DataLoaded
		}

		[ Dependency ]
		public IUnityContainer Container
		{
			set
			{
				m_container = value;

				if( m_container != null )
				{
					m_container.Resolve<Func<IIndexedExplicit>>();

					// Each service is resolved only if registered. Otherwise the property keeps
					// its current value.
					if ( m_container.IsRegistered<IPresentationService>() )
					{
						PresentationService = m_container.Resolve<IPresentationService>();
					}
					if ( m_container.IsRegistered<IResourceService>() )
					{
						ResourceService = m_container.Resolve<IResourceService>();
					}
					// Runs after the services are assigned, so overrides can use them. It is not
					// called when the container is null.
					OnContainerSet();
				}
			}
			get
			{
				return m_container;
			}
		}

		protected IPresentationService PresentationService { get; set; }

		protected IResourceService ResourceService { get; set; }
	}
}
