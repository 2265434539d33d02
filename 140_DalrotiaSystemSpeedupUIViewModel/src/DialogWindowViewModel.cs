/*
 * Backs a simple message dialog. Title, message and an optional help link are fixed at
 * construction and exposed read-only. ShowHelpCommand opens the link through the shell when one is
 * set.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using System.Diagnostics;
using ViewModel = Dalrotia.SystemSpeedup.Infrastructure.Presentation.ViewModel;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class DialogWindowViewModel : ViewModel
    {
        private readonly string _title;
        private readonly string _message;
        private readonly string _referer;

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        /// <summary>
        /// referer defaults to an empty string, which leaves CanShowHelp false.
        /// </summary>
        public DialogWindowViewModel(string title, string message, string referer = "")
        {
            this._title = title;
            this._message = message;
            this._referer = referer;
        }

        public string Message
        {
            get { return _message; }
        }

        public string Referer
        {
            get { return _referer; }
        }

        public string Title
        {
            get { return _title; }
        }

        #region Commands

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        ICommand showHelpCommand;

        public bool CanShowHelp
        {
            get { return !string.IsNullOrWhiteSpace(_referer); }
        }

        public ICommand ShowHelpCommand
        {
            get
            {
                // The command has no CanExecute of its own. ShowHelp checks CanShowHelp again, so
                // a blank or whitespace referer makes execution do nothing.
                return showHelpCommand ??
                    (showHelpCommand = new DelegateCommand(() => { ShowHelp(); }));
            }
        } 

        #endregion

        #region Command handlers

        private void ShowHelp()
        {
            if (CanShowHelp)
            {
                // Process.Start hands the string to the shell, which opens it with its associated
                // handler.
                Process.Start(_referer);
            }
        } 

        #endregion
    }
}
