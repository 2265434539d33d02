/*
 * Opens views in windows resolved by name from the Unity container. Each request resolves a window
 * shell and a view by key, sizes the window, and sets the window's content and data context. The
 * "MainWindow" registration becomes the owner of modal windows. Windows shown through the
 * Position-taking overloads and ShowModalWindow are registered under "Modal" or "Floating" plus
 * the view id. CloseWindow finds a window again through that same name.
 */
using Microsoft.Practices.Unity;
using System;
using System.Reflection;
using Dalrotia.GameBooster.Core.CommonUtils;

namespace Dalrotia.GameBooster.UI.Common
{
    internal class DialogService : IDialogService
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Resolves a ready-made window under popupKey instead of building one through
        /// createWindow. Its size and content come from that registration, and only the data
        /// context is set here.
        /// </summary>
        public bool? ShowDialog(object ownerViewModel, object viewModel, string popupKey)
        {
            var window = Container.Resolve<IShow>(popupKey);
            window.SetOwner(Container.Resolve<object>("MainWindow"));
            window.DataContext = viewModel;
            return window.ShowDialog();
        }
        /// <summary>
        /// The shorter overloads pass an empty title and a null position down. The window then
        /// keeps its own title and takes its size from the view.
        /// </summary>
        public void ShowFloatingWindow(object viewId, string title)
        {
            ShowFloatingWindow(viewId, title, null);
        }
        public bool? ShowDialog(object viewId, string title)
        {
            return ShowDialog(viewId, title, null);
        }
        public bool? ShowDialog(object viewId)
        {
            return ShowDialog(viewId, String.Empty);
        }
        public void ShowFloatingWindow(object viewId)
        {
            ShowFloatingWindow(viewId, String.Empty);
        }
        /// <summary>
        /// The window is registered before ShowDialog, which blocks until the window closes. This
        /// lets CloseWindow("x") find "Modalx" while the dialog is open.
        /// </summary>
        public bool? ShowDialog(object viewId, string title, Position position)
        {
            var window = createWindow(viewId, title, position, _windows.ModalWindow);
            Container.RegisterInstance("Modal" + viewId, window);
            return window.ShowDialog();
        }
        /// <summary>
        /// Show returns at once. The "Floating" prefix means CloseWindow, which only looks up
        /// "Modal" names, does not reach these windows.
        /// </summary>
        public void ShowFloatingWindow(object viewId, string title, Position position)
        {
            var window = createWindow(viewId, title, position, _windows.FloatingWindow);
            Container.RegisterInstance("Floating" + viewId, window);
            window.Show();
        }

        /// <summary>
        /// windowId.ToString() is the registration name of the shell, so each enum member must
        /// match a named IShow registration. A null or empty title leaves the shell's own title.
        /// </summary>
        private IShow createWindow(object viewId, string title, Position position, _windows windowId)
        {
            var window = Container.Resolve<IShow>(windowId.ToString());

            if (!String.IsNullOrEmpty(title))
            {
                window.Title = title;
            }

            var view = Container.Resolve<object>(viewId.ToString());

            if (position != null)
            {
                ((IHasContent)window).Content = view;
                window.Top = position.Top;
                window.Left = position.Left;
                window.Width = position.Width;
                window.Height = position.Height;
            }
            else
            {

                // Reflection reads the view's public Width and Height, which must be of type
                // double for the casts to succeed. The window then takes exactly the view's size.
                var heightProperty = view.GetType().GetProperty("Height");
                var widthProperty = view.GetType().GetProperty("Width");

                window.Width = (double)widthProperty.GetValue(view, null);
                window.Height = (double)heightProperty.GetValue(view, null);

                ((IHasContent)window).Content = view;
            }
            return window;
        }

        /// <summary>
        /// The window is not registered under any name here, so CloseWindow cannot find it. Owner
        /// setting is skipped for windows that do not implement IHasOwner.
        /// </summary>
        public void ShowModalDialog(object viewId, object viewModel)
        {
            var window = createWindow(viewId, null, null, _windows.ModalWindow);
            var hasOwner = window as IHasOwner;
            if (hasOwner != null)
            {
                hasOwner.SetOwner(Container.Resolve<object>("MainWindow"));
            }
            window.DataContext = viewModel;
            window.ShowDialog();
        }

        public void ShowModalWindow(object viewId)
        {
            ShowModalWindow(viewId, null);
        }

        public void ShowModalWindow(object viewId, object viewModel)
        {
            ShowModalWindow(viewId, viewModel, null);
        }
        public void ShowModalWindow(object viewId, object viewModel, Position position)
        {
            var window = createWindow(viewId, null, position, _windows.ModalDisplayWindow);

            var modalDisplayWindowName = "Modal" + viewId;

            Container.RegisterInstance(modalDisplayWindowName, window);
            // If the name is not registered as IShow afterwards, the error is logged and nothing
            // is shown.
            if (!Container.IsRegistered<IShow>(modalDisplayWindowName))
            {
                Log.Error(LogModule.GUI, String.Format("Can't show a modal window. Failed to register \"{0}\"", modalDisplayWindowName));
                return;
            }

            var hasOwner = window as IHasOwner;
            if (hasOwner != null)
            {
                hasOwner.SetOwner(Container.Resolve<object>("MainWindow"));
            }
            // A null viewModel leaves whatever DataContext the window or view already had.
            if (viewModel != null)
            {
                window.DataContext = viewModel;
            }
            window.ShowDialog();
        }
        /// <summary>
        /// Only names with the "Modal" prefix are looked up. An unknown key is logged, not thrown.
        /// </summary>
        public void CloseWindow(object key)
        {
            var windowName = "Modal" + key.ToString();
            if (Container.IsRegistered<IShow>(windowName))
            {
                var window = Container.Resolve<IShow>(windowName);
                window.Close();
            }
            else
            {
                Log.Error(LogModule.GUI, String.Format("Can't close a window. The instance \"{0}\" is not registered.", windowName));
            }
        }
        /// <summary>
        /// Member names are used as container registration names for the window shells.
        /// </summary>
        enum _windows
        {
            ModalDisplayWindow,
            ModalWindow,
            FloatingWindow
        }
    }
}
