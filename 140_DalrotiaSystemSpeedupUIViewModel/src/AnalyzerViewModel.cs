/*
 * Exposes localization text and the drive collection to the analyzer view, both taken from the
 * Unity container.
 */
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using ViewModel = Dalrotia.SystemSpeedup.Infrastructure.Presentation.ViewModel;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    class AnalyzerViewModel : ViewModel
    {
        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        /// <summary>
        /// Injected from the container registration named Drives.
        /// </summary>
        [Dependency("Drives")]
        public ICollection<Drive> Disks { get; set; }
    }
}
