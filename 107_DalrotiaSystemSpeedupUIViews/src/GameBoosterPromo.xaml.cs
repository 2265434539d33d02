/*
 * Code-behind for a promo view whose data context is set from the Unity container injected into
 * its setter-only Dependency property.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for GameBoosterPromo.xaml
    /// </summary>
    public partial class GameBoosterPromo : IHasDataContext
    {
        public GameBoosterPromo()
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
