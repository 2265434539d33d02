namespace Dalrotia.Optimizer.UI.ViewModels
{
  using System.ComponentModel;
  using System.Windows.Input;
  using System.Windows.Media;

  /// <summary>
  /// One property of a DiskOptimizerProfile.
  /// This class contains the UI elements for showing the property.
  /// It can contain a checkbox with a label or just a label or a button with a label.
  /// Only one of these properties can be true (read-only/button/checkbox).
  /// </summary>
  public class DiskOptimizerProfileProperty : INotifyPropertyChanged
  {
    #region Public Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets the kind: checkbox/button/label.
    /// This type is connected to hardcoded UI and cannot be freely extended without change the UI.
    /// </summary>
    /// <value>
    /// The kind.
    /// </value>
    public DiskOptimizerProfilePropertyKind Kind { get; set; }

    /// <summary>
    /// Gets or sets the caption (localized) of the property.
    /// </summary>
    /// <value>
    /// The caption.
    /// </value>
    public string Caption { get; set; }

    /// <summary>
    /// Gets or sets the description (localized) about what it does.
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is a label.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is read-only; otherwise, <c>false</c>.
    /// </value>
    public bool IsReadOnly { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this property is a checkbox and has a checked status currently.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is checked; otherwise, <c>false</c>.
    /// </value>
    public bool IsChecked { get; set; }

    /// <summary>
    /// Gets or sets the button command.
    /// </summary>
    /// <value>
    /// The button command.
    /// </value>
    public ICommand ButtonCommand { get; set; }


    /// <summary>
    /// Gets a value indicating whether this instance is checkbox.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is checkbox; otherwise, <c>false</c>.
    /// </value>
    public bool IsCheckBox
    {
      get
      {
        // Read-only always wins. For example, Kind CheckBox with IsReadOnly true gives IsCheckBox
        // false.
        return !IsReadOnly && Kind == DiskOptimizerProfilePropertyKind.CheckBox;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is a button.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is button; otherwise, <c>false</c>.
    /// </value>
    public bool IsButton
    {
      get
      {
        return !IsReadOnly && Kind == DiskOptimizerProfilePropertyKind.Button;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Updates the specified property name.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    public void Update(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }

      // Raises every property derived from IsReadOnly. These are computed getters with no setters
      // of their own, so nothing else would notify their bindings.
      if (propertyName.Equals("IsReadOnly"))
      {
        Update("IsCheckBox");
        Update("IsButton");
        Update("CheckmarkColor");
        Update("CheckmarkIcon");
      }

      if (propertyName.Equals("IsChecked"))
      {
        Update("CheckmarkColor");
        Update("CheckmarkIcon");
      }
    }

    /// <summary>
    /// A new brush is built on each read. The result depends only on IsChecked, so it refreshes
    /// only when IsChecked is raised.
    /// </summary>
    public SolidColorBrush CheckmarkColor
    {
      get
      {
        if (!IsChecked)
        {
          return (SolidColorBrush)new BrushConverter().ConvertFrom("#ff8809");
        }
        else
        {
          return (SolidColorBrush)new BrushConverter().ConvertFrom("#49a803");
        }
      }
    }

    public string CheckmarkIcon
    {
      get 
      {
        if (!IsChecked)
        {
          return "\uE019";
        }
        else
        {
          return "\uE021";
        }
      }
    }
    #endregion
  }
}
