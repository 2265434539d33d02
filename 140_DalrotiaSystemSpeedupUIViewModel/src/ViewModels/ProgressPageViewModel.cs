/*
 * Abstract base for progress pages: derived classes supply the title, image and indeterminate
 * flag, while Text and Progress are stored here and raise a change notification on every set, so
 * updates reach bound controls. InProgress starts as true. CancelPossible and CancelCommand can be
 * overridden and raise no notifications here.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Microsoft.Practices.Unity;
using System.Windows.Input;
using System.Windows.Media;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels
{
    public abstract class ProgressPageViewModel : ViewModel2
    {
        string _text;
        double _progress;
        public bool InProgress { get; set; } = true;

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        public abstract string Title { get; set; }
        public abstract bool ProgressIsIndeterminate { get; set; }
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                Update(nameof(Text));
            }
        }

        public virtual ICommand CancelCommand { get; }

        public virtual bool CancelPossible { get; set; }

        public abstract ImageSource Image { get; set; }

        public double Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                Update(nameof(Progress));
            }
        }
    }
}
