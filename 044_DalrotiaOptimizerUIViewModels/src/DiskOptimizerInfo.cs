/*
 * Holds one disk optimizer profile entry for binding: display texts, icons, apply and details
 * commands, the profile type and a selection flag. Setting IsSelected goes through Update. Update
 * raises the change and then also raises CaptionColor and IconColor, so bound views read both
 * brushes again.
 */
namespace Dalrotia.Optimizer.UI.ViewModels
{
  using System;
  using System.ComponentModel;
  using System.Windows.Input;
  using System.Windows.Media;

  using Dalrotia.Optimizer.Core.Services.Interface;
  
  public class DiskOptimizerInfo : INotifyPropertyChanged
  {
    #region Public Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Fields

    private bool _isSelected;

    /// <summary>
    /// ARGB hex string that both color properties parse into a brush.
    /// </summary>
    private const string SelectedColor = "#ff00aaff";

    #endregion


    #region Public Properties


    public string Icon { get; set; }

    public string Caption { get; set; }

    public ICommand ApplyCommand { get; set; }

    public ICommand DetailsCommand { get; set; }

    public DiskOptimizerProfileType ProfileType { get; set; }

    public string DetailsIcon { get; set; }

    public string Description { get; set; }

    public bool IsSelected
    {
      get
      {
        return _isSelected;
      }
      
      set
      {
        _isSelected = value;
        Update("IsSelected");
      }
    }

    /// <summary>
    /// Parses SelectedColor with BrushConverter into a new SolidColorBrush on each read.
    /// </summary>
    public Object CaptionColor
    {
      get
      {
        SolidColorBrush color = (SolidColorBrush) new BrushConverter().ConvertFromString(SelectedColor);

        return color;
      }
    }

    public Object IconColor
    {
      get
      {
        SolidColorBrush color = (SolidColorBrush)new BrushConverter().ConvertFromString(SelectedColor);

        return color;
      }
    }
    #endregion

    #region Public Methods

    public void Update(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }

      // The nested calls pass other names, so the recursion stops after one level. A null name
      // throws NullReferenceException here, after the event has already been raised.
      if (propertyName.Equals("IsSelected"))
      {
        this.Update("CaptionColor");
        this.Update("IconColor");
      }
    }
    #endregion
  }
}
