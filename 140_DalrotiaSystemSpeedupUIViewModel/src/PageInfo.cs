/*
 * Holds a page's Unity container, view key and active flag, and raises PropertyChanged only when
 * the flag changes, so bound views can react to page switches. Setting Container or ViewKey raises
 * no event.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    #region Using Directives

    using System.ComponentModel;
    using Microsoft.Practices.Unity;

    #endregion

    internal class PageInfo : INotifyPropertyChanged
    {
        #region Private Fields

        private bool _activePage;

        #endregion

        #region Public Properties

        public IUnityContainer Container { get; set; }

        public object ViewKey { get; set; }

        public bool ActivePage
        {
            get
            {
                return this._activePage;
            }

            set
            {
                // If the value is unchanged, nothing happens, so setting true twice notifies once.
                if (value != this._activePage)
                {
                    this._activePage = value;
                    this.Update("ActivePage");
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void Update(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
