/*
 * Holds the state a progress window binds to: a progress value and a nullable close flag. Each
 * setter stores its value and then passes the property's name to the base Update call.
 */
using Dalrotia.Optimizer.Infrastructure.Presentation;

using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;

using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class ProgressWindowViewModel : ViewModel2
    {
        private double progress;
        private bool? doClose;

        public object Texts
        {
            get
            {
                return this.Container.Resolve<Localization>();
            }
        }

        public double Progress
        {
            get { return this.progress; }
            set
            {
                progress = value;
                Update("Progress");

            }
        }

        public bool? DoClose
        {
            get { return this.doClose; }
            set
            {
                doClose = value;
                Update("DoClose");

            }
        }

        /// <summary>
        /// Asks for the window to close only by setting DoClose to true, which goes through the
        /// same setter as any other change.
        /// </summary>
        public void Close()
        {
            DoClose = true;
        }
    }
}
