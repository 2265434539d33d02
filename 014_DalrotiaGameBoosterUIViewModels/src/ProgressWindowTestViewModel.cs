/*
 * Provides a test page that simulates a long-running job with a progress window. `StartProgress`
 * takes "Floating" or "Modal", sets `Running` (which disables the command) and, on one task, opens
 * `TestProgressWindow` on the UI dispatcher with this view model as its data context. A second
 * task meanwhile pushes progress values 0 to 99 through the dispatcher, one every 100 ms. After
 * that it closes the window resolved under the parameter plus "TestProgressWindow" and clears
 * `Running`. All state lives in the base indexer under `_props` keys, and `Running` is the only
 * gate on the command.
 */
using System.Windows.Input;
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Common;
using Microsoft.Practices.Unity;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Windows.Threading;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    internal class ProgressWindowTestViewModel : ViewModel
    {
        // view variables
        private enum _props
        {
            Text,
            ProgressValue,
            ProgressNumber,
            Running
        }
     
        #region dependencies

        [Dependency]
        public IDialogService DialogService { get; set; }
        #endregion dependencies

        #region attach

        protected override void OnContainerSet()
        {
            // `Running` starts false so the can-execute, which reads it with `Get<bool>`, allows
            // the first start.
            this[_props.Running] = false;
            base.OnContainerSet();
            this[_props.Text] = "Simulator is running";
            this[_props.ProgressValue] = 0;
        }

        #endregion attach

        #region commands

        public ICommand StartProgress
        {
            get
            {
                // The command parameter arrives as a string choosing the window kind.
                return GetCommand<string>("Start Progress",
                    parameter =>
                    {
                        this[_props.Running] = true;
                        // Refreshes can-execute immediately, so the command is disabled for the
                        // rest of the run.
                        StartProgress.UpdateCommand();

                        Task.Factory.StartNew(() =>
                        {
                            // The window is resolved and shown through the dispatcher because UI
                            // objects must be created and touched on the UI thread.
                            Container.Resolve<Dispatcher>().Invoke(() =>
                            {
                                ((IHasDataContext)Container.Resolve<object>("TestProgressWindow")).DataContext = this;
                                // Any other parameter opens no window, yet the progress task below
                                // still runs.
                                switch (parameter)
                                {
                                    case "Floating":
                                        DialogService.ShowFloatingWindow("TestProgressWindow");
                                        break;

                                    case "Modal":
                                        DialogService.ShowModalWindow("TestProgressWindow");
                                        break;
                                }
                            });
                        });

                        // Starts independently of the window task, so progress updates may begin
                        // before the window is shown.
                        Task.Factory.StartNew(() =>
                       {
                           double progressNumber = 0;
                           // Runs 100 iterations, setting 0 through 99, about 10 seconds in total;
                           // 100 itself is never set.
                           while (progressNumber < 100)
                           {
                               // `Invoke` is synchronous, so the captured `progressNumber` is read
                               // on the UI thread before the loop increments it.
                               Container.Resolve<Dispatcher>().Invoke(() =>
                               {
                                   this[_props.ProgressNumber] = progressNumber;
                                   this[_props.ProgressValue] = progressNumber;
                               });
                               Thread.Sleep(100);
                               progressNumber++;
                           }
                       }).ContinueWith(t =>
                       {
                           Container.Resolve<Dispatcher>().Invoke(() =>
                           {
                               // Example: parameter "Modal" gives the key
                               // "ModalTestProgressWindow".
                               string viewName = parameter + "TestProgressWindow";
                               Container.Resolve<IShow>(viewName);
                               try
                               {
                                   Container.Resolve<IShow>(viewName).Close();
                               }
                               catch (Exception)
                               {
                                   throw;
                               }

                               // Clearing `Running` and refreshing the command re-enables Start
                               // for the next run.
                               this[_props.Running] = false;
                               StartProgress.UpdateCommand();
                           });
                       });
                    },
                    parameter => !Get<bool>(_props.Running));
            }
        }
        #endregion commands
    }
}
