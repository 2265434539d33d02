/*
 * Backs the release exception dialog. Each OnException resets the texts to localized defaults. If
 * a rules service is registered and returns a hint that can handle the problem, its texts replace
 * the defaults and the hint is kept. The OK command then runs the hint's fix and shows its result,
 * or, with no hint, ends the process.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Resources.Text;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Infrastructure.Exception
{
    internal class ReleaseExceptionViewModel : ViewModel2
    {
        [Microsoft.Practices.Unity.DependencyAttribute]
        public IExceptionService ExceptionService { get; set; }

        public string Title
        {
            get; set;
        }

        public ProblemSolutionHint CanHandleProblemResult { get; set; }

        public string ExceptionMessage { get; set; }

        public string OkButtonText { get; set; }

        public string CancelButtonText { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// The subscription happens once the container is set, so the handler can query the
        /// container for a rules service.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            //setup event to update the UI if OnException event is triggered
            //in effect, showing debug exceptions in debug mode
            ExceptionService.OnException += OnException;
        }

        private void UpdaterUi()
        {
            Update("Title");
            Update("CanHandleProblemResult");
            Update("ExceptionMessage");
            Update("OkButtonText");
            Update("CancelButtonText");
            Update("ErrorMessage");
        }

        private void OnException(System.Exception exception, String message)
        {
            Title = Localization.QuaneTo;
            // Cleared first so a hint from an earlier exception never carries over.
            CanHandleProblemResult = null;
            ExceptionMessage = message;
            OkButtonText = Localization.Close;
            CancelButtonText = Localization.Cancel;
            ErrorMessage = Localization.ExceptionMsgText;

            // The rules service is optional; without it the localized defaults stay.
            if (this.Container.IsRegistered<IExceptionRulesService>())
            {
                var hint = this.Container.Resolve<IExceptionRulesService>().CanHandleException(exception);
                if (hint != null && hint.CanHandle)
                {
                    this.CanHandleProblemResult = hint;
                    ExceptionMessage = hint.UserMessage;
                    ErrorMessage = hint.UserMessage;
                    Title = hint.UserTitle;
                    OkButtonText = hint.FixButtonText;
                    CancelButtonText = hint.CancelButtonText;
                    
                }
            }

            // Update runs only after every property has its final value, on both paths.
            UpdaterUi();
        }

        public ICommand OK
        {
            get
            {
                return GetCommand("OK", () =>
                {
                    // A hint is stored only when a rules service is registered, so the resolve
                    // below has a registration to use.
                    if (this.CanHandleProblemResult != null)
                    {
                        try
                        {
                            var res = this.Container.Resolve<IExceptionRulesService>().TryFixProblem(this.CanHandleProblemResult);
                            MessageBox.Show(res.UserMessage, res.UserTitle);
                        }
                        finally
                        {
                            // Cleared in finally, even if the fix throws, so the next press exits
                            // instead of retrying.
                            this.CanHandleProblemResult = null;   
                        }
                    }
                    else
                    {
                        // The process exits with code 0 through the application dispatcher.
                        Application.Current.Dispatcher.Invoke(new Action(() => Environment.Exit(0)));
                    }
                    
                });
            }
        }
    }
}
