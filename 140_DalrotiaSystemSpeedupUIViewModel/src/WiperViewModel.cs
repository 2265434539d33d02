/*
 * Exposes a drive collection, filled by the container through a named dependency, together with
 * the localized texts.
 */
using System.ComponentModel;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;
using System.Collections;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Infrastructure.Common;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class WiperViewModel : ViewModel
    {
        /// <summary>
        /// Backing field for Disks; it stays null until something sets the property.
        /// </summary>
        private ICollection<Drive> disks;

        #region Ctor
        public WiperViewModel()
        {
        }
        #endregion

        #region Localization

        public object Texts { get { return Container.Resolve<Localization>(); } }

        #endregion

        /// <summary>
        /// Unity injects the value registered under the name Drives when it builds up this object;
        /// the setter then passes the name Disks to Update.
        /// </summary>
        [Dependency("Drives")]
        public ICollection<Drive> Disks
        {
            get
            {
                return disks;
            }
            set
            {
                disks = value;
                Update("Disks");
            }
        }
    }
}
