/*
 * Abstract base for a shredder result page. On container injection, it resolves the registration
 * named FeatureName plus "ResultViewModel" and uses it as its DataContext. For example,
 * "FreeSpaceWiper" gives "FreeSpaceWiperResultViewModel". An unregistered name leaves DataContext
 * untouched.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    public abstract partial class DataShredderResult : UserControl, IHasDataContext
    {
        protected abstract string FeatureName { get; }

        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                string key = FeatureName + "ResultViewModel";
                if (value.IsRegistered<object>(key))
                {
                    DataContext = value.Resolve<object>(key);
                }
            }
        }

        protected DataShredderResult()
        {
            InitializeComponent();
        }

        object IHasDataContext.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
