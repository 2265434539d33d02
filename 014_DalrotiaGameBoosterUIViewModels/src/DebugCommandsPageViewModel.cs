/*
 * Collects, at container setup, every `ICommand` property of every registered type that derives
 * from `ViewModel`, and publishes the pairs of type name and command name as a bindable list for a
 * debug page.
 */
using Dalrotia.GameBooster.Infrastructure.Presentation;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    internal class DebugCommandsPageViewModel : ViewModel
    {
        // view variables
        private enum _collection
        {
            CommandsList
        }

        #region attach
        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // There is no de-duplication, so a type registered under several names has its
            // commands listed once per registration.
            var list1 = from r in Container.Registrations
                        where typeof(ViewModel).IsAssignableFrom(r.MappedToType)
                        select r.MappedToType;

            var collection = new ObservableCollection<ViewModelInfo>();
            foreach (var t in list1)
            {
                // `GetProperties()` returns public properties only, so commands exposed through
                // non-public properties are not listed.
                foreach (var p in t.GetProperties().Where(pi => typeof(ICommand).IsAssignableFrom(pi.PropertyType)))
                {
                    collection.Add(new ViewModelInfo { CommandName = p.Name, Name = t.Name });
                }
            }

            // Stored under the enum key in the base indexer, where the view binds to it.
            this[_collection.CommandsList] = collection;

        }

        #endregion attach

    }

    /// <summary>
    /// Row for the debug list; the code here fills only `Name` and `CommandName`.
    /// </summary>
    internal class ViewModelInfo
    {
        public object Name { get; set; }

        public object CommandName { get; set; }

        public object Command { get; set; }
    }
}
