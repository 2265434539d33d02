/*
 * Holds the state of a progress window for binding: a numeric progress value and a nullable close
 * flag, each passed by name to Update whenever it is set.
 */
using System.Windows;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class ProgressWindowViewModel : ViewModel2
    {
        #region Public Properties

        public object Texts => Container.Resolve<Localization>();

        public double Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                Update(nameof(Progress));
            }
        }

        private double progress;

        public bool? DoClose
        {
            get { return doClose; }
            set
            {
                doClose = value;
                Update(nameof(DoClose));
            }
        }

        private bool? doClose;

        #endregion

        #region Public Methods

        /// <summary>
        /// Requests closing by setting DoClose to true; the setter has no equality check, so a
        /// second call reports the same value again.
        /// </summary>
        public void Close()
        {
            DoClose = true;
        }

        #endregion
    }
}
