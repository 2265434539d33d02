/*
 * Page variant whose code-behind only loads its XAML, inheriting the rest from UpgradeNowMainBase.
 */
namespace Dalrotia.SystemSpeedup.UI.Views.Pages
{
    /// <summary>
    /// Interaction logic for UpgradeNowMain_Variant_4.xaml
    /// </summary>
    public partial class UpgradeNowMain_VariantIgnore_4 : UpgradeNowMainBase
    {
        public UpgradeNowMain_VariantIgnore_4()
        {
            InitializeComponent();
        }
    }
}
