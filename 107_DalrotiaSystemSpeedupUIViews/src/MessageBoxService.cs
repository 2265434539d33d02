/*
 * Shows message boxes by resolving dialog view models by name from the Unity container. When the
 * needed registrations are missing, it logs a warning and falls back to the stock WPF MessageBox.
 * The two shorter bool? overloads pass defaults into the eight-parameter overload, and GetResult
 * turns its result into true, false or null. The separate-window path runs both Init and
 * ShowDialog through the container's Dispatcher. The in-window path calls OnShowView and
 * OnHideView on the custom content's view model around ShowDialog. The integer overload supports
 * custom button titles and returns the raw result.
 */
using System;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public class MessageBoxService : IMessageBox
    { 
        /// <summary>
        /// Filled in by Unity property injection, and read by every Show overload.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Cancel, No and None map to false, and OK and Yes map to true. Any other value gives
        /// null.
        /// </summary>
        private bool? GetResult(MessageBoxResult result)
        {
            switch (result)
            {
                case MessageBoxResult.Cancel:
                case MessageBoxResult.No:
                case MessageBoxResult.None:
                    return false;
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    return true;
                default:
                    return null;
            }
        }

        public bool? Show(string messageBoxText, MessageBoxButton button)
        {
            // Defaults: no owner, Information icon, Cancel as the default result, and no separate
            // window.
            return Show(null, messageBoxText, button, MessageBoxImage.Information, MessageBoxResult.Cancel, MessageBoxOptions.None, null, false);
        }

        public bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon, bool useSeparateWindow)
        {
            return Show(null, messageBoxText, button, icon, MessageBoxResult.OK, MessageBoxOptions.None, null, useSeparateWindow);
        }

        public bool? Show(object owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options, object customContent = null, bool useSeparateWindow = false)
        {
            // Both registrations are required. If either one is missing, control falls through to
            // the logged fallback instead of trying the other path.
            if (useSeparateWindow)
            {
                if (Container.IsRegistered<object>("StandaloneMessageBoxDialogViewModel") &&
                    Container.IsRegistered<IDialogService>())
                {
                    var dialog = (StandaloneMessageBoxDialogViewModel)Container.Resolve<object>("StandaloneMessageBoxDialogViewModel");
                    var dialogService = Container.Resolve<IDialogService>();

                    //doing this because of runtime exceptions: Calling thread cannot access this object because a different thread owns it
                    Container.Resolve<Dispatcher>().Invoke(new Action(() => 
                    {
                        dialog.Init(Localization.QuaneTo, messageBoxText, button, icon);
                        dialogService.ShowDialog(owner, dialog, "StandaloneMessageBoxDialog");
                    }));

                    // Dispatcher.Invoke blocks until its delegate has finished, so Result is read
                    // only after the ShowDialog call inside it has returned.
                    return GetResult(dialog.Result);
                }
            }
            else
            {
                if (Container.IsRegistered<object>("MessageBoxDialogViewModel"))
                {
                    var dialog = (MessageBoxDialogViewModel)Container.Resolve<object>("MessageBoxDialogViewModel");
                    dialog.Init(messageBoxText, button, icon, customContent);

                    // The hooks fire only when the custom content exposes a DataContext that
                    // implements IViewModelEvents. OnShowView runs before the dialog and
                    // OnHideView runs after it, both on the dispatcher.
                    if (customContent is IHasDataContext)
                    {
                        Container.Resolve<Dispatcher>().Invoke(new Action(() =>
                        {
                            var dc = (customContent as IHasDataContext).DataContext;

                            if (dc is IViewModelEvents)
                            {
                                (dc as IViewModelEvents).OnShowView();
                            }
                        }));
                    }
                    

                    dialog.ShowDialog();

                    Container.Resolve<Dispatcher>().Invoke(new Action(() =>
                    {

                        if (customContent is IHasDataContext)
                        {
                            var dc = (customContent as IHasDataContext).DataContext;

                            if (dc is IViewModelEvents)
                            {
                                (dc as IViewModelEvents).OnHideView();
                            }
                        }

                    }));

                    return GetResult(dialog.Result);
                }
            }
         
            // The fallback is the only place defaultResult is used. The casts convert each enum by
            // its numeric value, so these enums must keep the same numbering as the System.Windows
            // ones.
            Log.Warning(LogModule.ApplicationModule, "Cannot show message box");
            return GetResult((MessageBoxResult)System.Windows.MessageBox.Show(messageBoxText, Localization.QuaneTo, (System.Windows.MessageBoxButton)button, (System.Windows.MessageBoxImage)icon, (System.Windows.MessageBoxResult)defaultResult));
        }

        /// <summary>
        /// No IsRegistered check is made here. The dialog's Result is returned as its integer value
        /// rather than being mapped through GetResult.
        /// </summary>
        public int Show(string messageBoxText, string[] buttonTitles, MessageBoxImage icon, uint highlightedInfo)
        {
            var dialog = (MessageBoxDialogViewModel)Container.Resolve<object>("MessageBoxDialogViewModel");
            dialog.Init(messageBoxText, buttonTitles, icon, highlightedInfo);
            dialog.ShowDialog();
            return (int)dialog.Result;
        }
    }
}
