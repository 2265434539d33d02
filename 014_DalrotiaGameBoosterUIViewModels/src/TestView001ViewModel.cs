/*
 * Provides a test navigation page. It exposes a snapshot of all container registrations and a list
 * of entries, each pairing a label with a command. Each command puts a resolved view into the
 * content holder registered as "Test001MainRegion". Both lists are built once, when the container
 * is set.
 */
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Common;
using Microsoft.Practices.Unity;
using System.Collections.ObjectModel;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    internal class TestView001ViewModel : ViewModel
    {
        // view variables
        private enum _collections
        {
            RegisteredItems,
            InfoList
        };

        #region attach

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // The collection copies the registrations present at this moment; registrations added
            // later do not appear.
            this[_collections.RegisteredItems] = new ObservableCollection<object>(Container.Registrations);
            createInfoList();
        }

        #endregion attach

        #region methods
        void createInfoList()
        {
            // Each entry gets its own named command, so executing one only swaps the region
            // content to its view.
            var info = new ObservableCollection<TestViewInfo>();

            info.Add(new TestViewInfo
            {
                Text = "UnityContainer",
                Command = GetCommand("UnityContainerView", () =>
                {
                    // The region and the view are resolved on every execution, so the region shows
                    // whatever instance the container returns for that key.
                    Container.Resolve<IHasContent>("Test001MainRegion").Content = Container.Resolve<object>("UnityContainerView");
                })
            }
            );

            info.Add(new TestViewInfo
            {
                Text = "Floating Window Test",
                Command = GetCommand("FloatingWindowTest", () =>
                {
                    Container.Resolve<IHasContent>("Test001MainRegion").Content = Container.Resolve<object>("FloatingWindowTest");
                })
            }
            );

            info.Add(new TestViewInfo
            {
                Text = "Progress Window Test",
                Command = GetCommand("Progress Window Test", () =>
                {
                    Container.Resolve<IHasContent>("Test001MainRegion").Content = Container.Resolve<object>("ProgressWindowTest");
                })
            }
            );
            // Stored under the enum key in the base indexer, where the view binds the entry list.
            this[_collections.InfoList] = info;
        }
        #endregion methods

        #region inner classes

        /// <summary>
        /// Row type for the entry list: label text plus the command to bind to.
        /// </summary>
        class TestViewInfo
        {
            public string Text { get; set; }

            public object Command { get; set; }
        }
        #endregion inner classes
    }
}
