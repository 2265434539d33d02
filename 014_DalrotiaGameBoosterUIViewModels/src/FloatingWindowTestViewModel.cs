/*
 * Provides a test page that lists container registrations whose mapped type directly derives from
 * a class named `UserControl`. The selected registration can be opened as a floating window or as
 * a modal dialog through `IDialogService`. The selection is stored in the base indexer under
 * `SelectedRegistration`. A listener on indexed property changes refreshes both commands whenever
 * that entry changes, so they become executable once something is selected. Registrations are
 * scanned once, when the container is set.
 */
using System.Collections.ObjectModel;
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Input;
using System.Linq;
using Dalrotia.GameBooster.Infrastructure.Common;
using Dalrotia.GameBooster.UI.ViewModels;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    internal class FloatingWindowTestViewModel : ViewModel
    {
        // view variables
        private enum _collections
        {
            Views
        }
        private enum _selections
        {
            SelectedRegistration
        }

        #region dependecies

        /// <summary>
        /// Injected by Unity; both commands use it to open the selected view.
        /// </summary>
        [Dependency]
        public IDialogService DialogService { get; set; }
        #endregion dependecies

        #region commands
        public ICommand Float
        {
            get
            {
                // The registration name serves as both the view key and the window title.
                return GetCommand("Float", () =>
                    DialogService.ShowFloatingWindow(Get<ContainerRegistration>(_selections.SelectedRegistration).Name, Get<ContainerRegistration>(_selections.SelectedRegistration).Name, new Position(400, 400, 400, 300)),
                    () => this[_selections.SelectedRegistration] != null);
            }
        }

        public ICommand Modal
        {
            get
            {
                return GetCommand("Modal", () =>
                    {
                        // `ShowDialog` returns a nullable bool; only `true` is reported as
                        // confirmed, and both `false` and `null` report cancelled.
                        bool? result = DialogService.ShowDialog(Get<ContainerRegistration>(_selections.SelectedRegistration).Name, "Modal Dialog Test", new Position(0, 0, 600, 500));
                        if (result == true)
                            Container.Resolve<IMessageBox>().Show("Confirmed", "Modal Dialog Result");
                        else
                            Container.Resolve<IMessageBox>().Show("Cancelled", "Modal Dialog Result");
                    },
                    () => this[_selections.SelectedRegistration] != null);
            }
        }
        #endregion commands

        #region attach

        public FloatingWindowTestViewModel()
        {
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // Resolves a change provider for this instance by overriding its `provider`
            // constructor argument, then subscribes to its indexed property events.
            var provider = Container.Resolve<IIndexedPropertyChangeProvider>(new ParameterOverride("provider", this));
            provider.OnIndexedPropertyChanged += onIndexedPropertyChanged;
            
            // Runs after the subscription is made, so storing the views list goes through the
            // provider as well.
            findViews();
        }

        #endregion attach

        #region methods

        void onIndexedPropertyChanged(object property, object oldValue, object newValue)
        {
            // Only a change to `SelectedRegistration` reaches the refresh; `UpdateCommand` makes
            // the UI re-query the can-execute of both commands.
            property.Switch<_selections>(s =>
            {
                if (s == _selections.SelectedRegistration)
                {
                    Modal.UpdateCommand();
                    Float.UpdateCommand();
                }
            });
        }

        void findViews()
        {
            var views = new ObservableCollection<ContainerRegistration>();
            // Compares only the direct base type's name, so a view deriving from a custom
            // `UserControl` subclass is skipped; the null check excludes types with no base type.
            foreach (ContainerRegistration registration in Container.Registrations.Where(r => r.MappedToType.BaseType != null && r.MappedToType.BaseType.Name == "UserControl"))
            {
                views.Add(registration);
            }
            this[_collections.Views] = views;
        }

        #endregion methods

    }
}
