/*
 * Popup view whose data context is assigned by passing the Unity container, injected through the
 * Dependency property, to SetDataContext.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class PromoAfterOptimizationPopup : IHasDataContext
    {
        public PromoAfterOptimizationPopup()
        {
            InitializeComponent();
        }
        
        [Dependency]
        public IUnityContainer Container
        {
            set { this.SetDataContext(value); }
        }
    }
}
