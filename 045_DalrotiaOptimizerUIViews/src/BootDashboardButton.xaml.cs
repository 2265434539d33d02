/*
 * A WPF user control for a dashboard entry with a title, description, icon character, action
 * button and optional pro badge. Each setting is a dependency property with a readable default, so
 * the control renders before anything is bound. InitializeComponent loads the XAML half of this
 * partial class, whose elements can bind to these properties.
 */
using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using System.Windows.Controls;
using System.Windows.Input;
using Dalrotia.Optimizer.UI.Resources.Text;

namespace Dalrotia.Optimizer.UI.Views
{
  public partial class BootDashboardButton : UserControl
  {
    #region Constructors

    public BootDashboardButton()
    {
      InitializeComponent();
    }

    #endregion

    #region Dependency Properties

    /// <summary>
    /// The owner type scopes the "Title" registration to this control, so sibling controls can
    /// register the same name without a clash.
    /// </summary>
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register("Title", typeof(string), typeof(BootDashboardButton), new PropertyMetadata(@"Title of Setting"));

    /// <summary>
    /// The wrapper only forwards to GetValue/SetValue. Bindings and styles write through the
    /// dependency property system directly, so logic added to this setter would be skipped for
    /// them.
    /// </summary>
    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register("Description", typeof(string), typeof(BootDashboardButton), new PropertyMetadata(@"Description text of the setting. This text can go over multiple lines and will wrap automatically"));

    public string Description
    {
      get { return (string)GetValue(DescriptionProperty); }
      set { SetValue(DescriptionProperty, value); }
    }

    /// <summary>
    /// The default is null, so the button has no action until a command is supplied.
    /// </summary>
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register("Command", typeof(ICommand), typeof(BootDashboardButton), new PropertyMetadata(null));

    public ICommand Command
    {
      get { return (ICommand)GetValue(CommandProperty); }
      set { SetValue(CommandProperty, value); }
    }

    public static readonly DependencyProperty ButtonTextProperty =
        DependencyProperty.Register("ButtonText", typeof(string), typeof(BootDashboardButton), new PropertyMetadata(@"ButtonText"));

    public string ButtonText
    {
      get { return (string)GetValue(ButtonTextProperty); }
      set { SetValue(ButtonTextProperty, value); }
    }

    /// <summary>
    /// The icon is stored as a single char with default 'U', not as an image.
    /// </summary>
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register("Icon", typeof(char), typeof(BootDashboardButton), new PropertyMetadata('U'));

    public char Icon
    {
      get { return (char)GetValue(IconProperty); }
      set { SetValue(IconProperty, value); }
    }

    /// <summary>
    /// The default is true, so the badge shows unless a consumer sets it to false.
    /// </summary>
    public static readonly DependencyProperty ShowProBadgeProperty =
        DependencyProperty.Register("ShowProBadge", typeof(bool), typeof(BootDashboardButton), new PropertyMetadata(true));

    public bool ShowProBadge
    {
      get { return (bool)GetValue(ShowProBadgeProperty); }
      set { SetValue(ShowProBadgeProperty, value); }
    }

    public static readonly DependencyProperty ProBadgeCommandProperty =
        DependencyProperty.Register("ProBadgeCommand", typeof(ICommand), typeof(BootDashboardButton), new PropertyMetadata(null));

    public ICommand ProBadgeCommand
    {
      get { return (ICommand)GetValue(ProBadgeCommandProperty); }
      set { SetValue(ProBadgeCommandProperty, value); }
    }

	  /// <summary>
	  /// This is a plain read-only property, not a dependency property. Each get reads
	  /// Localization.ProBadgeText, and nothing raises change notification, so a binding keeps
	  /// whatever value it read when it was evaluated.
	  /// </summary>
	  public string ProBadgeText
	  {
		  get { return Localization.ProBadgeText; }
	  }

	  #endregion
  }
}
