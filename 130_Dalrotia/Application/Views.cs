// The views of the GameBooster UI program (the first commit has none), in their plainest working form: each
// page is registered as object under the name the view models resolve ("Games", "Settings", ...), with its view model
// ("<name>ViewModel") as data context; the windows are registered as IShow under the names the view models and
// DialogService ask for.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Common;
using Dalrotia.GameBooster.UI.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.UI.Application
{
    /// <summary>
    /// Holds the shared settings row template and the inverting converter, and registers every view
    /// with the container. The template is parsed from XAML once, when the class is first used, so
    /// a malformed string fails as a type-initialization error. Its check box and combo box bind
    /// the same Value, and IsCheckbox or IsCombobox decides which one shows.
    /// </summary>
    public static class ViewsModule
    {
        /// <summary>A settings row: title, description and a check box or a choice, as its style says.</summary>
        public static readonly DataTemplate SettingsRow = (DataTemplate)XamlReader.Parse(
            "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
            "<StackPanel Margin='4'><StackPanel.Resources><BooleanToVisibilityConverter x:Key='Visible' /></StackPanel.Resources>" +
            "<TextBlock Text='{Binding Title}' FontWeight='Bold' /><TextBlock Text='{Binding Description}' TextWrapping='Wrap' />" +
            "<CheckBox IsChecked='{Binding Value}' Visibility='{Binding IsCheckbox, Converter={StaticResource Visible}}' />" +
            "<ComboBox ItemsSource='{Binding Items}' SelectedIndex='{Binding Value}' Visibility='{Binding IsCombobox, Converter={StaticResource Visible}}' />" +
            "<Button Content='{Binding ProBadgeText}' Command='{Binding ProBadgeCommand}' Visibility='{Binding ShowProBadge, Converter={StaticResource Visible}}' />" +
            "</StackPanel></DataTemplate>");

        /// <summary>
        /// Maps true to false and back in both directions. The bound value must be a bool, since
        /// the cast throws on null or on another type.
        /// </summary>
        public static readonly IValueConverter Not = new NotConverter();

        public static void Register(IUnityContainer container)
        {
            // Every UserControl in the namespace of Views.Games is registered as object under its
            // class name, so Games is registered under "Games". The container keeps one instance
            // of each, so a page resolved twice is the same control.
            foreach (var t in typeof(ViewsModule).Assembly.GetTypes().Where(t => t.Namespace == typeof(Views.Games).Namespace && typeof(UserControl).IsAssignableFrom(t)))
                container.RegisterType(typeof(object), t, t.Name, new ContainerControlledLifetimeManager());
            // These three names share DialogWindow. Without a lifetime manager each resolve
            // creates a new window, which modal use needs because a closed WPF window cannot be
            // shown again.
            foreach (var name in new[] { "ModalWindow", "ModalDisplayWindow", "FloatingWindow" })
                container.RegisterType<IShow, DialogWindow>(name);
            container.RegisterType<IShow, Views.MessageBoxDialog>("MessageBoxDialog");
            container.RegisterType<IShow, Views.PathConfirmationDialog>("PathConfirmationDialog");
            // Resolving the main window here runs its injected Container setter, which resolves
            // "MainWindowViewModel", so that view model must already be registered when Register
            // is called.
            var mainWindow = container.Resolve<Views.MainWindow>();
            // The same instance is registered under IShow and under object, so both lookups of
            // "MainWindow" give the one window.
            container.RegisterInstance<IShow>("MainWindow", mainWindow);
            container.RegisterInstance<object>("MainWindow", mainWindow);
        }

        private class NotConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
        }
    }

    /// <summary>A window that shows a view (DialogService) or a dialog's content.</summary>
    public class DialogWindow : Window, IShow, IHasContent
    {
        public DialogWindow()
        {
            // Windows size to their content and open centred on the owner given through SetOwner.
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// An owner that is not a Window leaves the window with no owner.
        /// </summary>
        public void SetOwner(object owner) => Owner = owner as Window;
    }
}

namespace Dalrotia.GameBooster.UI.Application.Views
{
    /// <summary>Gives a page its view model, named after it.</summary>
    public static class Page
    {
        /// <summary>
        /// The view model's name is the view's class name plus "ViewModel", so SettingsBoostPage
        /// gets "SettingsBoostPageViewModel".
        /// </summary>
        public static void Bind(FrameworkElement view, IUnityContainer container) => view.DataContext = container.Resolve<object>(view.GetType().Name + "ViewModel");
    }

    public partial class MainWindow : IShow, IHasContent
    {
        public MainWindow() { InitializeComponent(); }
        /// <summary>
        /// The container sets this property after construction, so InitializeComponent has already
        /// run when the data context arrives. Each Loaded then calls OnShowView, but only if the
        /// data context implements IViewModelEvents.
        /// </summary>
        [Dependency] public IUnityContainer Container { set { Page.Bind(this, value); Loaded += (s, e) => (DataContext as IViewModelEvents)?.OnShowView(); } }
        public void SetOwner(object owner) => Owner = owner as Window;
    }

    public partial class GameBooster { public GameBooster() { InitializeComponent(); } [Dependency] public IUnityContainer Container { set { Page.Bind(this, value); } } }
    public partial class Games { public Games() { InitializeComponent(); } [Dependency] public IUnityContainer Container { set { Page.Bind(this, value); } } }
    public partial class GameListSettings { public GameListSettings() { InitializeComponent(); } [Dependency] public IUnityContainer Container { set { Page.Bind(this, value); } } }
    public partial class Settings { public Settings() { InitializeComponent(); } [Dependency] public IUnityContainer Container { set { Page.Bind(this, value); } } }
    public partial class SettingsGeneralPage { public SettingsGeneralPage() { InitializeComponent(); } [Dependency] public IUnityContainer Container { set { Page.Bind(this, value); } } }
    public partial class SettingsBoostPage { public SettingsBoostPage() { InitializeComponent(); } [Dependency] public IUnityContainer Container { set { Page.Bind(this, value); } } }
    public partial class SettingsRestorePage { public SettingsRestorePage() { InitializeComponent(); } [Dependency] public IUnityContainer Container { set { Page.Bind(this, value); } } }
    public partial class SettingsExclusionsPage { public SettingsExclusionsPage() { InitializeComponent(); } [Dependency] public IUnityContainer Container { set { Page.Bind(this, value); } } }
    public partial class About { public About() { InitializeComponent(); } [Dependency] public IUnityContainer Container { set { Page.Bind(this, value); } } }
    public partial class UpgradeNowMain { public UpgradeNowMain() { InitializeComponent(); } [Dependency] public IUnityContainer Container { set { Page.Bind(this, value); } } }

    /// <summary>The product's message box (MessageBoxDialogViewModel): it closes when the view model says so.</summary>
    public class MessageBoxDialog : DialogWindow
    {
        public MessageBoxDialog()
        {
            // The content binds to the view model's Text, ShowNotAgain and button commands, and
            // each button shows only while its visible flag is true.
            Content = XamlReader.Parse(
                "<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' MaxWidth='480' Margin='8'>" +
                "<StackPanel.Resources><BooleanToVisibilityConverter x:Key='Visible' /></StackPanel.Resources>" +
                "<TextBlock Text='{Binding Text}' TextWrapping='Wrap' Margin='4' />" +
                "<CheckBox IsChecked='{Binding ShowNotAgain}' Visibility='{Binding ShowAgainVisible, Converter={StaticResource Visible}}' Margin='4' />" +
                "<StackPanel Orientation='Horizontal' HorizontalAlignment='Right'>" +
                "<Button Content='OK' Command='{Binding OkCommand}' Visibility='{Binding OkVisible, Converter={StaticResource Visible}}' Width='80' Margin='4' />" +
                "<Button Content='Yes' Command='{Binding YesCommand}' Visibility='{Binding YesVisible, Converter={StaticResource Visible}}' Width='80' Margin='4' />" +
                "<Button Content='No' Command='{Binding NoCommand}' Visibility='{Binding NoVisible, Converter={StaticResource Visible}}' Width='80' Margin='4' />" +
                "<Button Content='Cancel' Command='{Binding CancelCommand}' Visibility='{Binding CancelVisible, Converter={StaticResource Visible}}' Width='80' Margin='4' />" +
                "</StackPanel></StackPanel>");
            // The title follows the view model's Caption.
            SetBinding(TitleProperty, new Binding("Caption"));
            // A handler is attached each time a MessageBoxDialogViewModel becomes the data
            // context, and the window closes once that model reports DoClose as true.
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is MessageBoxDialogViewModel viewModel)
                    viewModel.PropertyChanged += (o, p) => { if (p.PropertyName == "DoClose" && viewModel.DoClose == true) Close(); };
            };
        }
    }

    /// <summary>Confirms or edits a new game's folder (PathConfirmationDialogViewModel).</summary>
    public class PathConfirmationDialog : DialogWindow
    {
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                // The view model is resolved when the container injects this property, so the
                // controls are built only at that point and not in the constructor.
                var viewModel = (PathConfirmationDialogViewModel)value.Resolve<object>("PathConfirmationDialogViewModel");
                // The text box gets a copy of GamePath, not a binding, so edits reach the view
                // model only through OK.
                var path = new TextBox { Text = viewModel.GamePath, MinWidth = 400, Margin = new Thickness(4) };
                var ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(4) };
                var cancel = new Button { Content = "Cancel", IsCancel = true, Width = 80, Margin = new Thickness(4) };
                // Marking it cancelled first means that closing by Cancel, Escape or the title bar
                // leaves it cancelled; only OK clears the flag.
                viewModel.Cancelled = true;
                ok.Click += (s, e) => { viewModel.GamePath = path.Text; viewModel.Cancelled = false; Close(); };
                Content = new StackPanel { Children = { path, new StackPanel { Orientation = Orientation.Horizontal, Children = { ok, cancel } } } };
            }
        }
    }
}
