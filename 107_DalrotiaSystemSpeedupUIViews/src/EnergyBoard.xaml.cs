/*
 * Scrollable board view that gets its data context by passing the injected Unity container to
 * SetDataContext, and that scrolls back to the top on navigation.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class EnergyBoard : UserControl, IHasDataContext, ISetScrollPosition
    {
        [Dependency]
        public IUnityContainer Container
        {
            set => this.SetDataContext(value);
        }

        public EnergyBoard()
        {
            InitializeComponent();
        }

        public void ScrollToTop(string previousView)
        {
            // Coming from a view whose name starts with "UpgradeNow" skips ScrollToHome, so the
            // current scroll position is kept.
            if (previousView.StartsWith("UpgradeNow"))
            {
                return;
            }

            scrollView.ScrollToHome();
        }
    }
}
