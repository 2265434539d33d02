/*
 * Hosts the registration form as a WPF window that can be opened from Windows Forms code, and
 * wires it to a RegistrationViewModel built from the communicator proxy. Property changes on the
 * view model drive the view: a new error rebuilds the error text, with an optional clickable link,
 * and a change in running state swaps the cursor for the whole application. Callers pass the
 * unique id and subtitle through SetUserData and then call Show. When the view model raises
 * CloseWindow, the window closes, sends the login-status notification and clears the unique id.
 */
namespace Dalrotia.OE.MiniGui
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Forms.Integration;
    using System.Windows.Input;
    using System.Windows.Navigation;

    using Dalrotia.OE.Communicator.Interface;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.GUIHelpers;
    using Dalrotia.OE.WinCore.Utility;

    public partial class RegistrationWindow : Window, IWpfWindow
    {
        private readonly IUriLauncher uriLauncher;

        public RegistrationWindow(ICommunicatorClientProxy communicatorClientProxy, IUriLauncher uriLauncher)
        {
            this.uriLauncher = uriLauncher;
            this.RegistrationViewModel = new RegistrationViewModel(communicatorClientProxy);
            this.RegistrationViewModel.CloseWindow += this.RegistrationViewModelOnCloseWindow;
            this.RegistrationViewModel.PropertyChanged += this.PropertyChange;

            // The styles are merged before InitializeComponent so that they are already in the
            // window's resources when its markup loads.
            this.InitializeResources();
            this.InitializeComponent();

            // Lets keyboard input reach this modeless WPF window when a Windows Forms message loop
            // opens it.
            ElementHost.EnableModelessKeyboardInterop(this);
        }

        public RegistrationViewModel RegistrationViewModel { get; private set; }

        private Hyperlink CreateHyperlink(Uri uri)
        {
            var run = new Run(uri.AbsoluteUri);
            var hyperlink = new Hyperlink(run) { NavigateUri = uri };

            hyperlink.RequestNavigate += this.OnHyperlinkClick;
            return hyperlink;
        }

        private void OnHyperlinkClick(object sender, RequestNavigateEventArgs e)
        {
            this.uriLauncher.OpenSecure(e.Uri);
        }

        /// <summary>
        /// Updates the error message or the mouse pointer.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Property event args.</param>
        private void PropertyChange(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored.
            if (e.PropertyName == "ErrorMessage")
            {
                this.SetContentsOfErrorTextBlock();
            }
            else if (e.PropertyName == "IsRegistrationRunning")
            {
                this.SetMousePointer();
            }
        }

        private void SetContentsOfErrorTextBlock()
        {
            // remove all old inlines
            this.ErrorTextBlock.Inlines.Clear();

            // add one inline with message
            this.ErrorTextBlock.Inlines.Add(this.RegistrationViewModel.ErrorMessage.ErrorMessage);

            // add one inline with link
            if (!string.IsNullOrEmpty(this.RegistrationViewModel.ErrorMessage.Link))
            {
                // Uri(string) throws if Link is not an absolute URI, which leaves the error text
                // holding only the message.
                Hyperlink link = this.CreateHyperlink(new Uri(this.RegistrationViewModel.ErrorMessage.Link));
                this.ErrorTextBlock.Inlines.Add(link);
            }
        }

        private void SetMousePointer()
        {
            // OverrideCursor applies to the whole application, and null restores each element's
            // normal cursor.
            Mouse.OverrideCursor = this.RegistrationViewModel.IsRegistrationRunning ? Cursors.Wait : null;
        }

        private void InitializeResources()
        {
            var controlStyles = new ResourceDictionary
                {
                    Source = new Uri("Dalrotia.Oe.MiniGui;component/ControlStyles.xaml", UriKind.RelativeOrAbsolute)
                };

            this.Resources.MergedDictionaries.Add(controlStyles);
        }

        private void RegistrationViewModelOnCloseWindow(object sender, EventArgs eventArgs)
        {
            this.Close();
            this.RegistrationViewModel.SendLoginStatusNotification();
            // The id is cleared only after the notification has been sent.
            this.ResetUniqueID();
        }

        private void ResetUniqueID()
        {
            this.RegistrationViewModel.UniqueId = string.Empty;
        }

        public void Show()
        {
            base.Show();
            base.Activate();
            FocusManager.SetFocusedElement(this, this.RegisterUserName.TextBox);
            // The null is cast so that the overload taking a string dictionary is chosen, which
            // means no extra event properties are sent.
            EventTracker.Instance.TrackEventDeferredAsync("MiniGUI Register Open", 500, (Dictionary<string, string>)null);
        }

        public void Hide(HideMode hideMode)
        {
            // The hide mode is ignored, so every mode just hides the window.
            Hide();
        }

        public void Hide()
        {
            base.Hide();
        }

        public void SetUserData(string uniqueId, string registerSubtitleText)
        {
            this.RegistrationViewModel.UniqueId = uniqueId;
            // The subtitle text is expanded against the MiniGui resource strings before it is
            // shown.
            this.RegisterSubtitle.Text = ResourceStringExpander.Expand(Properties.ResourcesEvreBexMiniGui.ResourceManager, registerSubtitleText);
        }
    }
}
