#region Using Directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.ViewModels;
using Microsoft.Practices.Unity;
#endregion

namespace Dalrotia.PrivacyPal.UI.Views
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                // A null container leaves DataContext untouched instead of throwing.
                if (value != null)
                {
                    // For this class the key is "AboutViewModel"; renaming the class changes the
                    // key that must be registered.
                    var viewKey = this.GetType().Name + "ViewModel";
                    if (value.IsRegistered<object>(viewKey))
                    {
                        DataContext = value.Resolve<object>(viewKey);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="About"/> class.
        /// </summary>
        public About()
        {
            // Initialize component
            InitializeComponent();
        }

        /// <summary>
        /// Called when [request bring into view].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The RequestBringIntoViewEventArgs instance containing the event data.</param>
        private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Only allow for keyboard navigation
            if (Keyboard.IsKeyDown(Key.Down) || Keyboard.IsKeyDown(Key.Up))
            {
                // While Up or Down is held, the scroll request goes through so keyboard selection
                // stays visible.
                return;
            }

            // Do not allow requestbringintoview for the selected item
            ComboBoxItem item = ((ComboBoxItem) e.TargetObject);
            // The cast assumes every request comes from a ComboBoxItem. The selected item may
            // still scroll into view.
            if (item.Content == boxLanguage.SelectedItem)
            {
                return;
            }

            // Marking other requests handled stops the list jumping to items under the mouse.
            e.Handled = true;
        }
    }
}
