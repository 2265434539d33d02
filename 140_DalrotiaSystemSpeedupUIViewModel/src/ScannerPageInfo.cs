/*
 * Holds one scanner page's display data and container, and raises PropertyChanged only for
 * ActivePage, so bound views can follow page switches; the other properties change silently.
 */
using System;
using System.ComponentModel;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    internal class ScannerPageInfo : INotifyPropertyChanged
    {
        private bool _activePage;

        public Object Name { get; set; }

        public Object Content { get; set; }

        public Object ViewKey { get; set; }

        public bool ActivePage
        {
            get { return _activePage; }
            set
            {
                // Setting the same value raises no event, which avoids redundant view refreshes.
                if (value != _activePage)
                {
                    _activePage = value;
                    Update("ActivePage");
                }
            }
        }

        private void Update(string propertyName)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public IUnityContainer Container { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
