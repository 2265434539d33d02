/*
 * Test page that runs a simulated progress of about ten seconds in a test window. The
 * StartProgress command takes "Floating" or "Modal" and sets Running, which disables the command.
 * It then shows TestProgressWindow with this view model as its data context and counts
 * ProgressValue and ProgressNumber from 0 to 99 on a background task. When the counting ends, a
 * continuation closes a window resolved by name and clears Running, which re-enables the command.
 * All writes that the view binds to go through the container's Dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    internal class ProgressWindowTestViewModel : ViewModel
    {
        enum _props
        {
            Text,
            ProgressValue,
            ProgressNumber,
            Running
        }

        [Dependency] public IDialogService DialogService { get; set; }

        protected override void OnContainerSet()
        {
            // Running starts as false, so StartProgress is enabled when the page opens.
            this[_props.Running] = false;
            base.OnContainerSet();
            this[_props.Text] = "Simulator is running";
            this[_props.ProgressValue] = 0;
        }

        public ICommand StartProgress
        {
            get
            {
                return GetCommand<string>("Start Progress",
                                          parameter =>
                                          {
                                              this[_props.Running] = true;
                                              // Re-queries the can-execute check, which now reads
                                              // Running as true and disables the button until the
                                              // continuation resets it.
                                              StartProgress.UpdateCommand();
                                              Task.Factory.StartNew(() =>
                                              {
                                                  Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(() =>
                                                      {
                                                          ((IHasDataContext)Container.Resolve<object>("TestProgressWindow")).DataContext = this;
                                                          // Any parameter other than Floating or Modal shows
                                                          // no window, but the counting below still runs.
                                                          switch(parameter)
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
                                              var task = Task.Factory.StartNew(() =>
                                                  {
                                                      // 100 steps with 100 ms sleeps take about ten
                                                      // seconds. Invoke is synchronous, so each step's
                                                      // value of n is written before the loop advances.
                                                      for (var n = 0.0d; n < 100.0d; n++)
                                                      {
                                                          Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(() =>
                                                              {
                                                                  this[_props.ProgressNumber] = n;
                                                                  this[_props.ProgressValue] = n;
                                                              });
                                                          System.Threading.Thread.Sleep(100);
                                                      }
                                                  });
                                              // Runs after the counting task ends, whether it
                                              // finished normally or failed.
                                              task.ContinueWith(t =>
                                                                 Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(() =>
                                                                     {
                                                                         
                                                                         // The window to close is looked up as the parameter
                                                                         // followed by TestProgressWindow, for example
                                                                         // FloatingTestProgressWindow.
                                                                         var windowName = parameter + "TestProgressWindow";
                                                                         Container.Resolve<IShow>(windowName);
                                                                         try
                                                                         {
                                                                             Container.Resolve<IShow>(windowName).Close();
                                                                         }
                                                                         catch (Exception)
                                                                         {
                                                                             throw;
                                                                         }
                                                                         // Clearing Running and re-querying the command
                                                                         // enable it again for another run.
                                                                         this[_props.Running] = false;
                                                                         StartProgress.UpdateCommand();
                                                                     }));
                                          },
                                          parameter => !Get<bool>(_props.Running));
            }
        }
    }
}
