/*
 * Holds one checkbox setting for binding: its texts, its on/off value, and the section and key it
 * belongs to.
 */
using System.ComponentModel;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public class CheckboxInfo : INotifyPropertyChanged 
    {
        public string Id;
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Value { get; set; }
        public string Section { get; set; }
        public string Key { get; set; }

        /// <summary>
        /// The properties do not raise change events themselves, so a caller must call Update with
        /// the property name after changing one.
        /// </summary>
        public void Update(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
