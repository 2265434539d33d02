/*
 * Describes one row of a disk optimizer profile for data binding, with a kind, caption and
 * description, and flags that decide whether the row shows as an editable check box, a button
 * wired to ButtonCommand, or neither. Its auto-properties raise no notification by themselves, so
 * callers must call Update with the property name after changing IsReadOnly or IsChecked. Update
 * then also signals the derived properties that depend on that change.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class DiskOptimizerProfileProperty : INotifyPropertyChanged
    {
        public DiskOptimizerProfilePropertyKind Kind { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsChecked { get; set; }
        public ICommand ButtonCommand { get; set; }

        /// <summary>
        /// A read-only row is neither a check box nor a button, whatever its Kind says.
        /// </summary>
        public bool IsCheckBox { get { return (!IsReadOnly && Kind == DiskOptimizerProfilePropertyKind.CheckBox); } }
        public bool IsButton { get { return (!IsReadOnly && Kind == DiskOptimizerProfilePropertyKind.Button); } }

        public void Update(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            // Each nested Update call uses a name that matches neither branch, so the recursion
            // stops after one level.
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


        public SolidColorBrush CheckmarkColor
        {
            get
            {

                // Every get parses a hex string into a new brush, with one color for unchecked
                // rows and another for checked rows.
                if (!this.IsChecked)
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
                if (!this.IsChecked)
                {
                    return "\xE019";
                }
                else
                {
                    return "\xE021";
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
    }

}
