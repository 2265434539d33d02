/*
 * Test hub page that lists the test views. When the container is set, it exposes every container
 * registration as RegisteredItems and builds InfoList. Each InfoList entry pairs a label with a
 * command that puts a named view, resolved from the container, into the Test001MainRegion content
 * host. ViewModelInfo carries the type and command names that the debug commands page gathers.
 */
using System.Collections.ObjectModel;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    internal class TestView001ViewModel : ViewModel
    {
        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // The registrations are copied into the collection once, so registrations added later
            // do not appear.
            this[_collections.RegisteredItems] = new ObservableCollection<object>(Container.Registrations);
            createInfoList();
        }

        private void createInfoList()
        {
            var infoList = new ObservableCollection<TestViewInfo>()
                {
                    new TestViewInfo()
                    {
                        Text = "UnityContainer",
                        Command = GetCommand("UnityContainerView", () =>  Container.Resolve<IHasContent>("Test001MainRegion").Content = Container.Resolve<object>("UnityContainerView"))
                    },
                    new TestViewInfo()
                    {
                        Text = "Floating Window Test",
                        Command = GetCommand("FloatingWindowTest", () => Container.Resolve<IHasContent>("Test001MainRegion").Content = Container.Resolve<object>("FloatingWindowTest"))
                    },
                    new TestViewInfo()
                    {
                        Text = "Progress Window Test",
                        Command = GetCommand("Progress Window Test", () => Container.Resolve<IHasContent>("Test001MainRegion").Content = Container.Resolve<object>("ProgressWindowTest"))
                    }

                };

            this[_collections.InfoList] = infoList;
        }

        /// <summary>
        /// Row type for InfoList; Command holds the ICommand returned by GetCommand, typed as
        /// object.
        /// </summary>
        class TestViewInfo
        {
            public string Text { get; set; }
            public object Command { get; set; }
        }

        private enum _collections
        {
            RegisteredItems,
            InfoList,
        }
    }
    class ViewModelInfo
    {
        public object Name { get; set; }
        public object CommandName { get; set; }
        public object Command { get; set; }
    }
}
