/*
 * Fills a bound list of installed-program rows with two fixed sample entries when the container is
 * set; nothing is read from the system. InstalledProgramInfo holds each row's fields as display
 * strings, and the list is stored through the base view model's indexer.
 */
using System;
using System.Collections.ObjectModel;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    class InstalledProgramInfo
    {
        public string Name { get; set; }
        public string Publisher { get; set; }
        public string InstalledOn { get; set; }

        public string Size { get; set; }

        public string Version { get; set; }
    }

    class InstalledProgramsViewModel : ViewModel
    {
        private enum _collections
        {
            InstalledProgramsList
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            var installedProgramsList = new ObservableCollection<InstalledProgramInfo>();

            installedProgramsList.Add(new InstalledProgramInfo
            {
                Name = "Photoshop",
                Publisher = "Adobe",
                InstalledOn = "15.01.2015",
                Size = "240 MB",
                Version = "4.0.4827"
            });

            installedProgramsList.Add(new InstalledProgramInfo
            {
                Name = "Office",
                Publisher = "Microsoft",
                InstalledOn = "17.01.2015",
                Size = "905 MB",
                Version = "12.0"
            });

            // The enum value is the key under which the view binds to this list.
            this[_collections.InstalledProgramsList] = installedProgramsList;
        }
    }
}
