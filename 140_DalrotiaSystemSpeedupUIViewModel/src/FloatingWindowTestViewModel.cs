/*
 * Test page for opening registered views as floating windows or modal dialogs. When the container
 * is set, it subscribes to its own indexed property changes and collects the registrations that
 * look like user controls into Views. Choosing an entry in SelectedRegistration re-queries the
 * Float and Modal commands. Both commands are enabled only while a registration is selected, and
 * they open the view named by that registration through the dialog service.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    internal class FloatingWindowTestViewModel : ViewModel
    {
        [Dependency] public IDialogService DialogService { get; set; }

        public FloatingWindowTestViewModel()
        {
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // The provider is built for this instance through the parameter override, so its
            // events report this view model's indexed properties.
            var provider = Container.Resolve<IIndexedPropertyChangeProvider>(new ParameterOverride("provider", this));
            provider.OnIndexedPropertyChanged += onIndexedPropertyChanged;
            findViews();
        }

        void onIndexedPropertyChanged(object property, object oldValue, object newValue)
        {
            // Only a change to SelectedRegistration matters here; other keys are ignored.
            property.Switch<_selections>(s =>
            {
                switch (s)
                {
                    case _selections.SelectedRegistration:
                        Modal.UpdateCommand();
                        Float.UpdateCommand();
                        break;
                }
            }
                );
        }

        public ICommand Float
        {
            get
            {
                // The selected registration's name is passed as both the first and the second
                // argument of the floating window call.
                return GetCommand("Float",
                                  () => { DialogService.ShowFloatingWindow(Get<Microsoft.Practices.Unity.ContainerRegistration>(_selections.SelectedRegistration).Name, Get<Microsoft.Practices.Unity.ContainerRegistration>(_selections.SelectedRegistration).Name, new Position(400, 400, 400, 300)); },
                                  () => (this[_selections.SelectedRegistration] != null));
            }
        }

        public ICommand Modal
        {
            get
            {
                return GetCommand("Modal",
                                  () =>
                {
                    // A true result reports Confirmed; a false or null result reports Cancelled.
                    bool? result = DialogService.ShowDialog(Get<Microsoft.Practices.Unity.ContainerRegistration>(_selections.SelectedRegistration).Name, "Modal Dialog Test", new Position(0, 0, 600, 500));
                    if (result.HasValue && (bool)result)
                    {
                        Container.Resolve<IMessageBox>().Show("Confirmed", "Modal Dialog Result");
                    }
                    else
                    {
                        Container.Resolve<IMessageBox>().Show("Cancelled", "Modal Dialog Result");
                    }
                },
                () => (this[_selections.SelectedRegistration] != null));
            }
        }
        
        private void findViews()
        {
            var views = new ObservableCollection<ContainerRegistration>();
            // Matches only types whose direct base class is named UserControl, so a type derived
            // further down is not included.
            foreach (var r in Container.Registrations.Where(r => r.MappedToType.BaseType != null && r.MappedToType.BaseType.Name == "UserControl"))
                views.Add(r);
            this[_collections.Views] = views;
        }

        private enum _collections
        {
            Views,
        }

        enum _selections
        {
            SelectedRegistration,
        }
    }
}
