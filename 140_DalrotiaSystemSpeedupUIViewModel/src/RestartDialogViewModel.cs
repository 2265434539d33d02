using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Common;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// View model for Restart dialog view
    /// </summary>
    public class RestartDialogViewModel : ViewModel2
    {
        /// <summary>
        /// Text resources
        /// </summary>
        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        #region DoClose

        private bool? doClose;
        /// <summary>
        /// Gets or sets DoClose value
        /// </summary>
        public bool? DoClose
        {
            get
            {
                return doClose;
            }
            set
            {
                doClose = value;

                Update("DoClose");
            }
        }

        #endregion

        #region CloseCommand

        private ICommand closeCommand;
        /// <summary>
        /// Returns the CloseCommand
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                // Created on first use and reused, so the view always binds to the same command
                // instance.
                return closeCommand ?? (closeCommand = new DelegateCommand(Close));
            }
        }

        /// <summary>
        /// Set DoClose value to True. This will close the window.
        /// </summary>
        public void Close()
        {
            // The binding sees true, which closes the window; the field is then reset quietly,
            // with no notification, so a later Close raises a change again.
            DoClose = true;
            doClose = null;
        }

        #endregion

        #region RestartCommand

        private ICommand restartCommand;
        /// <summary>
        /// Returns the RestartCommand
        /// </summary>
        public ICommand RestartCommand
        {
            get
            {
                // Created lazily once, the same way as CloseCommand.
                return restartCommand ?? (restartCommand = new DelegateCommand(Restart));
            }
        }

        /// <summary>
        /// Application restart
        /// </summary>
        private void Restart()
        {
            // Shuts the running application down first, then starts its executable again. The path
            // comes from the assembly that defines the application's type.
            var app = Container.Resolve<IApplication>();

            app.Shutdown();
            System.Diagnostics.Process.Start(System.Reflection.Assembly.GetAssembly(app.GetType()).Location);
        }

        #endregion

    }
}
