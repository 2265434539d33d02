/*
 * Holds one boot optimizer filter entry for binding: the filter, its title, a command that
 * switches to it, and a pro badge that can be shown or hidden.
 */
namespace Dalrotia.Optimizer.UI.ViewModels
{
  using System.ComponentModel;

  using Dalrotia.Optimizer.UI.Resources.Text;

  public class BootOptimizerItemsFilterInfo : INotifyPropertyChanged
  {
    #region Public Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Fields

    private bool _showProBadge;

    #endregion
    
    #region Public Properties
    
    public ItemsFilter Filter { get; set; }
    
    public string Title { get; set; }

    public System.Windows.Input.ICommand ChangeFilterCommand { get; set; }

    public string ProBadgeText { get; set; }

    public bool ShowProBadge 
    {
      get
      {
        return _showProBadge;
      }
      
      // Setting ShowProBadge also announces ProBadgeText, so a bound badge label is read again
      // along with its visibility. Setting Filter, Title, the command or the badge text raises no
      // notification.
      set
      {
        _showProBadge = value;
        Update("ShowProBadge");
        Update("ProBadgeText");
      }
    }

    #endregion

    #region Protected Methods
    
    /// <summary>
    /// Raises PropertyChanged only when a handler is attached. Subclasses can override it.
    /// </summary>
    protected virtual void Update(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion
  }
}
