/*
 * A user control for a short application list. It exposes two bindable dependency properties: a
 * DisplayStatus flag and the ApplicationItem list to show. Its data context comes from the
 * injected Unity container through SetDataContext. IHasDataContext maps straight onto the
 * element's DataContext.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;


namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for MiniApplicationList.xaml
    /// </summary>
    public partial class MiniApplicationList : UserControl , IHasDataContext
    {
        public MiniApplicationList()
        {
            InitializeComponent();
        }

        public bool DisplayStatus
        {
            get { return (bool)GetValue(DisplayStatusProperty); }
            set { SetValue(DisplayStatusProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so the status is hidden unless a caller or binding sets it.
        /// </summary>
        public static readonly DependencyProperty DisplayStatusProperty = DependencyProperty.Register("DisplayStatus",
            typeof(bool), typeof(MiniApplicationList), new PropertyMetadata(false));


        public List<ApplicationItem> Items
        {
            get { return (List<ApplicationItem>) GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value);}
        }

        /// <summary>
        /// No metadata is given, so the default is null. Because List&lt;T&gt; raises no
        /// collection-change events, only assigning a new list notifies bindings; adding items to
        /// the current one does not.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items",
                                                                                              typeof(List<ApplicationItem>), typeof(MiniApplicationList));



        [Dependency]
        public IUnityContainer Container
        {
            // Write-only; the container is used only at injection time to set the data context.
            set { this.SetDataContext(value); }
        }

        #region IHasDataContext

        object IHasDataContext.DataContext
        {
            get
            {
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }

        #endregion
    }
}
