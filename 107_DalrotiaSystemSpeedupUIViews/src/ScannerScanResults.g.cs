#pragma warning disable 1591

namespace Dalrotia.SystemSpeedup.UI.Views {
    
    
    /// <summary>
    /// ScannerScanResults
    /// </summary>
    public class ScannerScanResults : System.Windows.Controls.UserControl, Dalrotia.SystemSpeedup.UI.Common.IHasDataContext, System.Windows.Markup.IComponentConnector {
        
        
        #line 23 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.Grid LayoutRoot;
        
        #line default
        #line hidden
        
        
        #line 26 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.StackPanel pnlCount;
        
        #line default
        #line hidden
        
        
        #line 28 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.Viewbox vbChart;
        
        #line default
        #line hidden
        
        
        #line 29 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal PieControl chart;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.Label lblName;
        
        #line default
        #line hidden
        
        
        #line 56 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.Grid gridLabels;
        
        #line default
        #line hidden
        
        
        #line 67 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.CheckBox lblCategory;
        
        #line default
        #line hidden
        
        
        #line 83 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.Button btnRestoreDefaults;
        
        #line default
        #line hidden
        
        
        #line 100 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.Label lblSize;
        
        #line default
        #line hidden
        
        
        #line 105 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.StackPanel pnlSelected;
        
        #line default
        #line hidden
        
        
        #line 107 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.Label lblSelected;
        
        #line default
        #line hidden
        
        
        #line 109 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.Label lblSelectedValue;
        
        #line default
        #line hidden
        
        
        #line 120 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.Label lblSelectedValue2;
        
        #line default
        #line hidden
        
        
        #line 128 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.StackPanel pnlAll;
        
        #line default
        #line hidden
        
        
        #line 129 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.Label lblAll;
        
        #line default
        #line hidden
        
        
        #line 131 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.Label lblAllValue;
        
        #line default
        #line hidden
        
        
        #line 151 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.Control helper;
        
        #line default
        #line hidden
        
        
        #line 164 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.ListBox listBox;
        
        #line default
        #line hidden
        
        
        #line 166 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.TextBlock txtDescription;
        
        #line default
        #line hidden
        
        
        #line 169 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Shapes.Rectangle heightHelper;
        
        #line default
        #line hidden
        
        
        #line 185 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
        internal System.Windows.Controls.Control CategoryScanResults;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        public ScannerScanResults() {
            InitializeComponent();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Dalrotia.SystemSpeedup.UI.Views;component/pages/dashboard%20views/scanresults/scannerscanres" +
                    "ults.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Avira.SystemSpeedup.UI.Views\Pages\Dashboard_Views\ScanResults\ScannerScanResults.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [Microsoft.Practices.Unity.Dependency()]
        public Microsoft.Practices.Unity.IUnityContainer Container  {
            set {
                Dalrotia.SystemSpeedup.UI.Common.UnityResolutionExtensions.SetDataContext((Dalrotia.SystemSpeedup.UI.Common.IHasDataContext)(this), value);
            }
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.LayoutRoot = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.pnlCount = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 3:
            this.vbChart = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 4:
            this.chart = ((PieControl)(target));
            return;
            case 5:
            this.lblName = ((System.Windows.Controls.Label)(target));
            return;
            case 6:
            this.gridLabels = ((System.Windows.Controls.Grid)(target));
            return;
            case 7:
            this.lblCategory = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 8:
            this.btnRestoreDefaults = ((System.Windows.Controls.Button)(target));
            return;
            case 9:
            this.lblSize = ((System.Windows.Controls.Label)(target));
            return;
            case 10:
            this.pnlSelected = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 11:
            this.lblSelected = ((System.Windows.Controls.Label)(target));
            return;
            case 12:
            this.lblSelectedValue = ((System.Windows.Controls.Label)(target));
            return;
            case 13:
            this.lblSelectedValue2 = ((System.Windows.Controls.Label)(target));
            return;
            case 14:
            this.pnlAll = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 15:
            this.lblAll = ((System.Windows.Controls.Label)(target));
            return;
            case 16:
            this.lblAllValue = ((System.Windows.Controls.Label)(target));
            return;
            case 17:
            this.helper = ((System.Windows.Controls.Control)(target));
            return;
            case 18:
            this.listBox = ((System.Windows.Controls.ListBox)(target));
            return;
            case 19:
            this.txtDescription = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 20:
            this.heightHelper = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 21:
            this.CategoryScanResults = ((System.Windows.Controls.Control)(target));
            return;
            }
            this._contentLoaded = true;
        }

        object Dalrotia.SystemSpeedup.UI.Common.IHasDataContext.DataContext {
            get {
                return DataContext;
            }
            set {
                DataContext = value;
            }
        }
    }
}

#pragma warning restore 1591
