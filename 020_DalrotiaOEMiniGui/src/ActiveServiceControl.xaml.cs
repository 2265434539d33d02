using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.MiniGui
{

    /// <summary>
    /// Interaction logic for ActiveServiceControl.xaml
    /// </summary>
    public class ActiveServiceControl : UserControl, IComponentConnector
    {
        public static readonly DependencyProperty ButtonCommandProperty =
            DependencyProperty.Register("ButtonCommand", typeof(ICommand), typeof(ActiveServiceControl));

        private string currentVisualState = "Active";

        public ActiveServiceControl()
        {
            InitializeComponent();

            InitializeResources();
            
            DataContextChanged += OnDataContextChanged;
        }

        void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            var serviceViewModel = DataContext as ServiceViewModel;
            if (serviceViewModel == null)
            {
                return;
            }

            UpdateState(GetVisualState(true, serviceViewModel));
        }

        void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            var serviceViewModel = DataContext as ServiceViewModel;
            if (serviceViewModel == null)
            {
                return;
            }

            UpdateState(GetVisualState(false, serviceViewModel));
        }

        void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var serviceViewModel = DataContext as ServiceViewModel;
            if (serviceViewModel == null)
            {
                return;
            }

            UpdateState(GetVisualState(true, serviceViewModel));
        }

        private void UpdateState(string newVisualState)
        {
            if (newVisualState == currentVisualState)
            {
                return;
            }

            VisualStateManager.GoToState(this, newVisualState, false);
            currentVisualState = newVisualState;
        }

        private string GetVisualState(bool isMouseOver, ServiceViewModel serviceViewModel)
        {
            if (serviceViewModel != null)
            {
                var serviceStatus = serviceViewModel.ServiceModel.CurrentStatus;
                if (isMouseOver && serviceViewModel.Enabled == false)
                {
                    // Inactive MouseOver State
                    return "InactiveMouseOver";
                }
                else if (serviceStatus == ServiceModel.Status.Downloading)
                {
                    // Downloading State
                    return "Downloading";  
                }
                else if (serviceStatus == ServiceModel.Status.Installing)
                {
                    // Installing State
                    return "Installing";
                }
                else if (serviceStatus == ServiceModel.Status.Pending)
                {
                    // Pending Notification State
                    return "Pending"; 
                }
            }

            // The default is based on the Mouse
            if (isMouseOver == false)
            {
                // Active
                return "Active";
            }

            // MouseOver
            return "MouseOver";
            
        }


        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var serviceVieModel = DataContext as ServiceViewModel;

            if (serviceVieModel != null)
            {
                serviceVieModel.ServiceModel.PropertyChanged += ServiceViewModelOnPropertyChanged;
            }

            UpdateState(GetVisualState(IsMouseOver, serviceVieModel));
        }

        private void ServiceViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName != "CurrentStatus")
            {
                return;
            }

            var serviceVieModel = DataContext as ServiceViewModel;
            if (serviceVieModel == null)
            {
                return;
            }

            UiThreadHelper.InvokeUiThread(() => UpdateState(GetVisualState(IsMouseOver, serviceVieModel)));
        }

        private void InitializeResources()
        {
            var controlStyleDictionary = new ResourceDictionary
            {
                    Source = new Uri("Dalrotia.OE.MiniGui;component/ControlStyles.xaml", UriKind.RelativeOrAbsolute)
            };

            Resources.MergedDictionaries.Add(controlStyleDictionary);
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            var uri = new Uri("/Dalrotia.OE.MiniGui;component/activeservicecontrol.xaml", UriKind.Relative);

            Application.LoadComponent(this, uri);
        }

        /// <summary>
        /// Create a dynamic Delegate of a handler
        /// </summary>
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        [SuppressMessage(
                "Microsoft.Performance",
                "CA1811:AvoidUncalledPrivateCode")]
        internal Delegate _CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connects the specified connection id.
        /// </summary>
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [SuppressMessage(
                "Microsoft.Design",
                "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [SuppressMessage(
                "Microsoft.Maintainability",
                "CA1502:AvoidExcessiveComplexity",
                Justification = "Generated Code")]
        [SuppressMessage(
                "Microsoft.Performance",
                "CA1800:DoNotCastUnnecessarily",
                Justification = "Generated Code")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    root = ((ActiveServiceControl)(target));
                    root.MouseEnter += UserControl_MouseEnter;
                    root.MouseLeftButtonDown += UserControl_MouseLeftButtonDown;
                    root.MouseLeave += UserControl_MouseLeave;
                    return;
                case 2:
                    LayoutRoot = ((Grid)(target));
                    return;
                case 3:
                    VisualStateGroup = ((VisualStateGroup)(target));
                    return;
                case 4:
                    Active = ((VisualState)(target));
                    return;
                case 5:
                    MouseOver = ((VisualState)(target));
                    return;
                case 6:
                    InactiveMouseOver = ((VisualState)(target));
                    return;
                case 7:
                    Downloading = ((VisualState)(target));
                    return;
                case 8:
                    Installing = ((VisualState)(target));
                    return;
                case 9:
                    Pending = ((VisualState)(target));
                    return;
                case 10:
                    this.logoWrapper = ((Grid)(target));
                    return;
                case 11:
                    this.warningStatus = ((Border)(target));
                    return;
                case 12:
                    this.bottomBorder = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 13:
                    this.topBorder = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 14:
                    this.rightBorder = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 15:
                    this.grid = ((Grid)(target));
                    return;
                case 16:
                    this.licenceType = ((TextBlock)(target));
                    return;
                case 17:
                    this.title = ((TextBlock)(target));
                    return;
                case 18:
                    this.subtitle = ((TextBlock)(target));
                    return;
                case 19:
                    this.actionShadow = ((Button)(target));
                    return;
                case 20:
                    this.downloadElements = ((Grid)(target));
                    return;
                case 21:
                    this.DownloadPiece = ((PiePiece)(target));
                    return;
                case 22:
                    this.settings = ((System.Windows.Controls.Canvas)(target));
                    return;
            }
            this._contentLoaded = true;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ActiveServiceControl root;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Grid LayoutRoot;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.VisualStateGroup VisualStateGroup;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.VisualState Active;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.VisualState MouseOver;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.VisualState InactiveMouseOver;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.VisualState Downloading;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.VisualState Installing;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.VisualState Pending;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Grid logoWrapper;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Border warningStatus;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Shapes.Rectangle bottomBorder;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Shapes.Rectangle topBorder;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Shapes.Rectangle rightBorder;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Grid grid;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBlock licenceType;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBlock title;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBlock subtitle;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button actionShadow;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Grid downloadElements;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal PiePiece DownloadPiece;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Canvas settings;

        private bool _contentLoaded;
    }
}
