/*
 * Feature-list user control whose code-behind does nothing beyond loading its XAML layout.
 */
namespace Dalrotia.SystemSpeedup.UI.Views.Pages.UpgradeNow.User_Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UpgradeNowFeaturesList.xaml
    /// </summary>
    public partial class UpgradeNowFeaturesList : UserControl
    {   
        public UpgradeNowFeaturesList()
        {
            InitializeComponent();
        }
    }
}
