/*
 * Abstract base for a shredder progress page where each subclass supplies FeatureName. When Unity
 * injects the container, the page resolves the registration named FeatureName plus
 * "ProgressViewModel" as its DataContext. For example, "PartitionWiper" gives
 * "PartitionWiperProgressViewModel". DataContext stays unchanged if that name is unregistered.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    public abstract partial class DataShredderProgress : UserControl, IHasDataContext
    {
        protected abstract string FeatureName { get; }

        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                string key = FeatureName + "ProgressViewModel";
                if (value.IsRegistered<object>(key))
                {
                    DataContext = value.Resolve<object>(key);
                }
            }
        }

        protected DataShredderProgress()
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
