/*
 * Shows in-app message boxes through a view model resolved from the Unity container and turns the
 * outcome into a nullable bool. Every Show overload funnels into the five-argument one. That
 * overload initialises the dialog view model and, through the container's Dispatcher, raises
 * OnShowView on custom content whose data context is IViewModelEvents. It then shows the dialog
 * and raises OnHideView. When no view model is registered, it logs an error and maps the supplied
 * default result instead.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.ViewModels;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.Views
{
    public class MessageBoxService : IMessageBox
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Yes and OK map to true, and No, Cancel and Close map to false. Any other value yields
        /// null.
        /// </summary>
        private bool? getResult(MessageBoxResult result)
        {
            switch (result)
            {
                case MessageBoxResult.No:
                case MessageBoxResult.Cancel:
                case MessageBoxResult.Close:
                    return false;
                case MessageBoxResult.Yes:
                case MessageBoxResult.OK:
                    return true;
                default:
                    return null;
            }
        }

        public bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, object customContent = null)
        {
            // The view model is looked up by name as an object; if it is not registered, no UI is
            // shown at all.
            if (Container.IsRegistered<object>("MessageBoxDialogViewModel"))
            {
                MessageBoxDialogViewModel viewModel = (MessageBoxDialogViewModel)Container.Resolve<object>("MessageBoxDialogViewModel");
                viewModel.Init(messageBoxText, button, icon, customContent);
                if (customContent is IHasDataContext)
                {
                    Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(() => {
                        var view = customContent as IHasDataContext;
                        if (view != null)
                        {
                            var viewModelEvents = view.DataContext;
                            if (viewModelEvents is IViewModelEvents)
                            {
                                (viewModelEvents as IViewModelEvents).OnShowView(); 
                            }
                        }
                    });
                }
                viewModel.ShowDialog();
                // Runs only after ShowDialog returns, so the hide notification always follows the
                // show notification. It does nothing when customContent is not IHasDataContext.
                Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(() => {
                    var view = customContent as IHasDataContext;
                    if (view != null)
                    {
                        var viewModelEvents = view.DataContext;
                        if (viewModelEvents is IViewModelEvents)
                        {
                            (viewModelEvents as IViewModelEvents).OnHideView(); 
                        }
                    }
                });
                return getResult(viewModel.Result);
            }
            Log.Error(LogModule.UserInterface, "Cannot show message box");
            // Example: the single-argument overload passes OK, so it returns true when no dialog
            // can be shown. The other overloads pass Cancel and return false.
            return getResult(defaultResult);
        }

        public bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(messageBoxText, button, icon, MessageBoxResult.Cancel);
        }

        public bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon, object customContent)
        {
            return Show(messageBoxText, button, icon, MessageBoxResult.Cancel, customContent);
        }

        public bool? Show(string messageBoxText)
        {
            return Show(messageBoxText, MessageBoxButton.None, MessageBoxImage.None, MessageBoxResult.OK);
        }

        /// <summary>
        /// The owner argument is ignored.
        /// </summary>
        public bool? Show(object owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(messageBoxText, button, icon, MessageBoxResult.Cancel);
        }
    }
}
