/*
 * Settings view code-behind whose write-only Container property receives the Unity container
 * through property injection and hands it to SetDataContext by way of IHasDataContext.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class Settings : IHasDataContext
    {
        public Settings()
        {
            InitializeComponent();    
        }

        [Dependency]
        public IUnityContainer Container
        {
            set { (this as IHasDataContext).SetDataContext(value); }
        }
    }
}
