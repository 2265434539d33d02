/*
 * Builds a debug list of the commands exposed by registered view models. When the container is
 * set, it scans the registrations for types mapped to a ViewModel subclass. It adds one
 * ViewModelInfo for each ICommand-typed public property and stores the collection under
 * CommandsList.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    internal class DebugCommandsPageViewModel : ViewModel
    {
        private enum _collection
        {
            CommandsList
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // A type registered under several names is listed once for each registration.
            var viewModelList = (from r in Container.Registrations where typeof (ViewModel).IsAssignableFrom(r.MappedToType) select r.MappedToType);
            var commands = new ObservableCollection<ViewModelInfo>();
            foreach (var type in viewModelList)
            {
                foreach(var p in from pi in type.GetProperties() where typeof(System.Windows.Input.ICommand).IsAssignableFrom(pi.PropertyType) select pi)
                {
                    commands.Add(new ViewModelInfo { CommandName = p.Name, Name = type.Name });
                }
            }
            this[_collection.CommandsList] = commands;
        }
    }
}
