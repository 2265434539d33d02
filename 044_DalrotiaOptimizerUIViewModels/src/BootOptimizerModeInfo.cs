namespace Dalrotia.Optimizer.UI.ViewModels
{
  using System.ComponentModel;
  using Dalrotia.Optimizer.Core.Services.Interface;

  /// <summary>
  /// The boot optimizer mode info.
  /// </summary>
  internal class BootOptimizerModeInfo : INotifyPropertyChanged
  {
    #region Public Events

    /// <summary>
    /// The property changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Fields

    private bool _isChecked;

    #endregion

    #region Public Properties
    
    /// <summary>
    /// Mode, the text properties and Enabled do not raise PropertyChanged. Set them before binding;
    /// only IsChecked updates a bound view later.
    /// </summary>
    public BootOptimizerMode Mode { get; set; }

    
    /// <summary>
    /// Gets or sets the boot time.
    /// </summary>
    public string BootTime { get; set; }

    /// <summary>
    /// Gets or sets the caption.
    /// </summary>
    public string Caption { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the description listing.
    /// </summary>
    public string[] DescriptionListing { get; set; }

    /// <summary>
    /// Gets or sets the enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets mode string.
    /// </summary>
    public string ModeString 
    { 
      // Returns the enum member name, so the view can compare against a plain string.
      get 
      {
        return Mode.ToString();
      }
    }

    /// <summary>
    /// Gets or sets the is checked.
    /// </summary>
    public bool IsChecked
    {
      get
      {
        return _isChecked;
      }

      // Raises IsChecked even when the value is unchanged, so every assignment notifies bindings.
      set
      {
        _isChecked = value;
        Update("IsChecked");
      }
    }

    /// <summary>
    /// Gets or sets the ProBadge label
    /// </summary>
    public string ProBadgeText { get; set; }

    /// <summary>
    /// Triggered when ProBadge is clicked
    /// </summary>
    public System.Windows.Input.ICommand ProBadgeCommand { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// The update.
    /// </summary>
    /// <param name="propertyName">
    /// The property name.
    /// </param>
    public virtual void Update(string propertyName)
    {
      // Public and virtual, so owners can raise any name, for example after changing an
      // auto-property that does not notify.
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion
  }
}
