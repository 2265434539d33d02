/*
 * Code-behind for the disk optimizer panel. The container injected by Unity goes to
 * SetDataContext, and the ProBadge is repositioned each time the apply button changes size.
 */
using System.Windows;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for PerformanceBoardDiskOptimizer.xaml
    /// </summary>
    public partial class PerformanceBoardDiskOptimizer : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                this.SetDataContext(value);
            }
        }

        public PerformanceBoardDiskOptimizer()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The badge's left margin equals the button's current width, so the badge shifts with
        /// every width change, while the bottom margin stays fixed at 40.
        /// </summary>
        private void BtnDiskOptimizerApply_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.ProBadge.Margin = new Thickness(
                    this.btnDiskOptimizerApply.ActualWidth,
                    0,
                    0,
                    40);
        }
    }
}
