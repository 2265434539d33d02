/*
 * A WPF user control for a toggleable dashboard setting with a title, description, icon character,
 * checked state and optional pro badge. Every value except the badge text is a dependency property
 * with a visible default, so the control renders before it is bound. InitializeComponent loads the
 * XAML half of this partial class.
 */
using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using System.Windows.Controls;
using System.Windows.Input;
using Dalrotia.Optimizer.UI.Resources.Text;

namespace Dalrotia.Optimizer.UI.Views
{
  public partial class BootDashboardSetting : UserControl
  {
    #region Constructors

    public BootDashboardSetting()
    {
      InitializeComponent();
    }

    #endregion

    #region Dependency Properties

    /// <summary>
    /// This is registered under this control as owner type, so it does not collide with the same
    /// "Title" name on BootDashboardButton.
    /// </summary>
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register("Title", typeof(string), typeof(BootDashboardSetting), new PropertyMetadata(@"Title of Setting"));

    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register("Description", typeof(string), typeof(BootDashboardSetting), new PropertyMetadata(@"Description text of the setting. This text can go over multiple lines and will wrap automatically"));

    public string Description
    {
      get { return (string)GetValue(DescriptionProperty); }
      set { SetValue(DescriptionProperty, value); }
    }

    /// <summary>
    /// The metadata is plain PropertyMetadata, so bindings default to one-way. A consumer that
    /// wants toggles written back must ask for TwoWay on its binding. The default is unchecked.
    /// </summary>
    public static readonly DependencyProperty IsCheckedProperty =
        DependencyProperty.Register("IsChecked", typeof(bool), typeof(BootDashboardSetting), new PropertyMetadata(false));

    public bool IsChecked
    {
      get { return (bool)GetValue(IsCheckedProperty); }
      set { SetValue(IsCheckedProperty, value); }
    }

    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register("Icon", typeof(char), typeof(BootDashboardSetting), new PropertyMetadata('U'));

    public char Icon
    {
      get { return (char)GetValue(IconProperty); }
      set { SetValue(IconProperty, value); }
    }

    /// <summary>
    /// The badge is shown by default and is hidden only when false is set explicitly.
    /// </summary>
    public static readonly DependencyProperty ShowProBadgeProperty =
        DependencyProperty.Register("ShowProBadge", typeof(bool), typeof(BootDashboardSetting), new PropertyMetadata(true));

    public bool ShowProBadge
    {
      get { return (bool)GetValue(ShowProBadgeProperty); }
      set { SetValue(ShowProBadgeProperty, value); }
    }

    public static readonly DependencyProperty ProBadgeCommandProperty =
        DependencyProperty.Register("ProBadgeCommand", typeof(ICommand), typeof(BootDashboardSetting), new PropertyMetadata(null));

    public ICommand ProBadgeCommand
    {
      get { return (ICommand)GetValue(ProBadgeCommandProperty); }
      set { SetValue(ProBadgeCommandProperty, value); }
    }

	  /// <summary>
	  /// This is not a dependency property. It rereads the localized string on each get and raises
	  /// no change notification when the string changes.
	  /// </summary>
	  public string ProBadgeText
	  {
		  get { return Localization.ProBadgeText; }
	  }

	  #endregion
  }
}
