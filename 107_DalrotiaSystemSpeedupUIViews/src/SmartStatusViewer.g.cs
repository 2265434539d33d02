#pragma warning disable 1591

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.Views {
    
    
    public class SmartStatusViewer : System.Windows.Controls.UserControl, Dalrotia.SystemSpeedup.UI.Common.IHasDataContext, System.Windows.Markup.IComponentConnector {
        private System.Windows.Controls.Grid _separatorsGrid;
        
        private double _scrollBarWidth;
        
        
        #line 124 "..\..\..\Pages\MaintenanceBoard\SmartStatusViewer.xaml"
        internal Dalrotia.SystemSpeedup.UI.Views.BackButtonControl btnSmartStatusBack;
        
        #line default
        #line hidden
        
        
        #line 129 "..\..\..\Pages\MaintenanceBoard\SmartStatusViewer.xaml"
        internal System.Windows.Controls.Grid GridIndicators;
        
        #line default
        #line hidden
        
        
        #line 145 "..\..\..\Pages\MaintenanceBoard\SmartStatusViewer.xaml"
        internal System.Windows.Controls.GridView SmartIndicatorsGridView;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        
        [Microsoft.Practices.Unity.DependencyAttribute()]
        public Microsoft.Practices.Unity.IUnityContainer Container {
            set {
                ((Dalrotia.SystemSpeedup.UI.Common.IHasDataContext)(this)).SetDataContext(value);
            }
        }
        
        /// <summary>
        /// SmartStatusViewer
        /// </summary>
        public SmartStatusViewer() {
            this.InitializeComponent();
            CreateSeparatorsGrid();
        }

        private void CreateSeparatorsGrid()
        {
            _separatorsGrid = new Grid();
            Panel.SetZIndex(_separatorsGrid, 1);
            GridIndicators.Children.Add(_separatorsGrid);

            SolidColorBrush separatorBrush =
                (SolidColorBrush) new BrushConverter().ConvertFrom("#0Ae9eff4");
            int colCount = SmartIndicatorsGridView.Columns.Count;
            for (int index = 0; index < colCount; index++)
            {
                if (index == 0)
                {
                    _separatorsGrid.ColumnDefinitions.Add(new ColumnDefinition());
                }
                else
                {
                    _separatorsGrid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(SmartIndicatorsGridView.Columns[index].Width)
                    });
                }

                var separator = new Border()
                {
                    BorderThickness = new Thickness(0, 0, index == colCount - 1 ? 0 : 2, 0),
                    BorderBrush = separatorBrush,
                };
                _separatorsGrid.Children.Add(separator);
                Grid.SetColumn(separator, index);
            }

            var binding = new Binding("SmartDataAvailable");
            binding.Converter = new BooleanToVisibilityConverter();
            _separatorsGrid.SetBinding(VisibilityProperty, binding);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = 0;
            for (int index = 1; index < SmartIndicatorsGridView.Columns.Count; index++)
            {
                width += SmartIndicatorsGridView.Columns[index].Width;
            }

            SmartIndicatorsGridView.Columns[0].Width = GridIndicators.ActualWidth -
                                                       width - _scrollBarWidth;
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            double scrollBarWidth = GridIndicators.ActualWidth - e.ViewportWidth;
            if (Math.Abs(scrollBarWidth - _scrollBarWidth) > 1)
            {
                _scrollBarWidth = scrollBarWidth;
                _separatorsGrid.Margin = new Thickness(0, 0, _scrollBarWidth, 0);
                OnSizeChanged(null, null);
            }
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Dalrotia.SystemSpeedup.UI.Views;component/pages/maintenanceboard/smartstatusviewer." +
                    "xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Pages\MaintenanceBoard\SmartStatusViewer.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.btnSmartStatusBack = ((Dalrotia.SystemSpeedup.UI.Views.BackButtonControl)(target));
            return;
            case 2:
            this.GridIndicators = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            
            #line 171 "..\..\..\Pages\MaintenanceBoard\SmartStatusViewer.xaml"
            ((System.Windows.Controls.ListView)(target)).AddHandler(System.Windows.Controls.ScrollViewer.ScrollChangedEvent, new System.Windows.Controls.ScrollChangedEventHandler(this.OnScrollChanged));
            
            #line default
            #line hidden
            
            #line 172 "..\..\..\Pages\MaintenanceBoard\SmartStatusViewer.xaml"
            ((System.Windows.Controls.ListView)(target)).SizeChanged += new System.Windows.SizeChangedEventHandler(this.OnSizeChanged);
            
            #line default
            #line hidden
            return;
            case 4:
            this.SmartIndicatorsGridView = ((System.Windows.Controls.GridView)(target));
            return;
            }
            this._contentLoaded = true;
        }

        #region Explicit interface implementations
        object Dalrotia.SystemSpeedup.UI.Common.IHasDataContext.DataContext {
            get {
                return this.DataContext;
            }
            set {
                this.DataContext = value;
            }
        }
        #endregion
    }
}

#pragma warning restore 1591
