/*
 * Abstract base for a shredder main page. Injection passes the Unity container straight to the
 * shared SetDataContext helper, with no named lookup of its own.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    public abstract partial class DataShredderMain : UserControl, IHasDataContext
    {
        /// <summary>
        /// No key is built here, unlike the choose, progress and result bases.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set { this.SetDataContext(value); }
        }

        protected DataShredderMain()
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
