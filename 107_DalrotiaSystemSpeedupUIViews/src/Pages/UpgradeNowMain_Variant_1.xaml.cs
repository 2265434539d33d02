namespace Dalrotia.SystemSpeedup.UI.Views.Pages
{
    /// <summary>
    /// Interaction logic for UpgradeNowMain_Variant_1.xaml
    /// </summary>
    public partial class UpgradeNowMain_Variant_1 : UpgradeNowMainBase
    {
        public UpgradeNowMain_Variant_1()
        {
            // The XAML root is UpgradeNowMainBase; its x:Class must name this class.
            InitializeComponent();
        }
    }
}
