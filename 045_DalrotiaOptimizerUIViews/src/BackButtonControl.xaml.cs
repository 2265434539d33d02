/*
 * User control whose code declares five dependency properties with CLR wrappers and loads its
 * markup through InitializeComponent. Every property registers the same empty change callback, so
 * setting a value runs no code in this class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dalrotia.Optimizer.Infrastructure.Common;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.UI.Views;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>
    /// Interaction logic for BackButtonControl.xaml
    /// </summary>
    public partial class BackButtonControl : UserControl
    {
        readonly int _btnActualWidth;

        /// <summary>
        /// Defaults: ObjectName is an empty string, Title, Text and Command are null, and Symbol is
        /// "#".
        /// </summary>
        public static readonly DependencyProperty ObjectNameProperty =
            DependencyProperty.Register("ObjectName", typeof (string), typeof (BackButtonControl),
                                        new PropertyMetadata("", ChangedProperty));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof (string), typeof (BackButtonControl),
                                        new UIPropertyMetadata(null, ChangedProperty));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof (string),
                                                                                             typeof (BackButtonControl),
                                                                                             new UIPropertyMetadata(null,
                                                                                                                    ChangedProperty
                                                                                                 ));

        /// <summary>
        /// Holds any ICommand; this class neither executes it nor checks CanExecute.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof (ICommand), typeof (BackButtonControl),
                                        new UIPropertyMetadata(null, ChangedProperty));

        public static readonly DependencyProperty SymbolProperty =
            DependencyProperty.Register("Symbol", typeof (string), typeof (BackButtonControl),
                                        new UIPropertyMetadata("#", ChangedProperty));

        /// <summary>
        /// InitializeComponent must run before any named element from the markup is used.
        /// </summary>
        public BackButtonControl()
        {
            InitializeComponent();
        }


        public string ObjectName
        {
            get { return (string)GetValue(ObjectNameProperty); }
            set { SetValue(ObjectNameProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public string Symbol
        {
            get { return (string)GetValue(SymbolProperty); }
            set { SetValue(SymbolProperty, value); }
        }

        /// <summary>
        /// Shared by all five registrations, so logic added here runs for each of them;
        /// args.Property tells which one changed.
        /// </summary>
        public static void ChangedProperty(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }
    }
}
