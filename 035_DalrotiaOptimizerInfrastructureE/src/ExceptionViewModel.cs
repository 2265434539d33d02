/*
 * Backs the debug exception view. When the injected service raises OnException, the handler shows
 * the exception's type and message, splits the message text into lines and turns each indented
 * line holding a drive path into a NavigationInfo entry. The lines stay in a field so RevertStack
 * can flip their order and rebuild the message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Infrastructure.Exception
{
    /// <summary>
    /// One path found in the message text, with the command bound to it.
    /// </summary>
    internal class NavigationInfo
    {
        #region public properties

        public object Command { get; set; }
        public string Path { get; set; }

        #endregion
    }
    internal class ExceptionViewModel : ViewModel2
    {
        #region public property

        [Microsoft.Practices.Unity.DependencyAttribute]
        public IExceptionService ExceptionService { get; set; }

        public String ExpanderHeader { get; set; }

        public ObservableCollection<NavigationInfo> ExceptionPaths { get; set; }

        public String ExceptionType { get; set; }

        public String ExceptionMessage { get; set; }

        #endregion

        #region private members
        private IEnumerable<String> _messageLines;
        #endregion
       
        /// <summary>
        /// The collection is created before subscribing, so OnException always finds it to clear.
        /// </summary>
        protected override void OnContainerSet()
        {
            this.ExpanderHeader = "Source Code Finds.";

            //new object to bind to
            this.ExceptionPaths = new ObservableCollection<NavigationInfo>();
            
            //setup event to update the UI if OnException event is triggered
            //in effect, showing debug exceptions in debug mode
           
            ExceptionService.OnException += this.OnException;
        }

        private void OnException(System.Exception exception, String message)
        {
            ExceptionPaths.Clear();
            ExceptionType = String.Join(" : ", exception.GetType().Name, exception.Message);
            ExceptionMessage = message;
            // Splitting on either character and dropping empty entries keeps CRLF pairs from
            // yielding blank lines.
            string[] messageLines = message.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            _messageLines = messageLines;
            foreach (var expander
                in messageLines.Where(p => p.StartsWith(" ") && !String.IsNullOrWhiteSpace(p)))
            {
                var i = expander.IndexOf(":\\");
                if (i > 0)
                {
                    ExceptionPaths.Add(new NavigationInfo()
                     {
                         Path = expander.Substring(i - 1), //strip off extra spaces at the beginning
                         Command = GetCommand((String path) =>
                         {
                             int i2 = path.LastIndexOf(":");
                             String file = path.Substring(0, i2);
                             String line = path.Substring(i2);
                             return;
                         })
                     });
                }
            }

            if (this.Container.IsRegistered<IExceptionRulesService>())
            {
                var hint = this.Container.Resolve<IExceptionRulesService>().CanHandleException(exception);
            }

            //this is the right context
            Update("ExceptionPaths");
            Update("ExceptionType");
            Update("ExceptionMessage");
        }

        public ICommand RevertStack
        {
            get
            {
                return GetCommand("RevertStack", () =>
                                                     {
                                                         // Reverse is deferred and wraps the previous
                                                         // sequence, so two presses restore the order; before
                                                         // any exception the field is null and Reverse
                                                         // throws.
                                                         var revertedLines = this._messageLines.Reverse();
                                                         this._messageLines = revertedLines;
                                                         // The lines are rejoined with "\n" only.
                                                         this.ExceptionMessage = revertedLines.Aggregate((a, b) => a + "\n" + b);
                                                         this.Update("ExceptionMessage");
                                                     });
            }
        }
    }
}
