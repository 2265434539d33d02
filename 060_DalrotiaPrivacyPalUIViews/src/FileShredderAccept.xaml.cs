/*
 * Sets this control's DataContext when Unity injects a container by resolving the view model
 * registered under the FileShredderChoose key, not a key built from this class's name, so this
 * view binds to that key's registration.
 */
#region Using Directives

using System.Windows.Controls;
using Dalrotia.PrivacyPal.UI.Common;
using Microsoft.Practices.Unity;
#endregion

namespace Dalrotia.PrivacyPal.UI.Views
{
    /// <summary>
    /// Interaction logic for FileShredderAccept.xaml
    /// </summary>
    public partial class FileShredderAccept : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                // A fixed key, unlike About's name-derived one; if it is not registered,
                // DataContext stays unchanged.
                string viewKey = "FileShredderChooseViewModel";
                if (value.IsRegistered<object>(viewKey)) 
                {
                        DataContext = value.Resolve<object>(viewKey);
                }                

            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileShredderAccept"/> class.
        /// </summary>
        public FileShredderAccept()
        {
            InitializeComponent();
        }
    }

}
