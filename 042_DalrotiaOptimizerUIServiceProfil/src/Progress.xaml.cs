extern alias speedup;
// The profiler's progress window (after its SystemSpeedup twin in 079): shows the service being
// processed and closes at 100 %; the work thread starts once the window is loaded.
using System.Threading;
using System.Windows;
using speedup::Dalrotia.SystemSpeedup.Core.Host.Library.WinServices;

namespace Dalrotia.Optimizer.UI.ServiceProfiler
{
    public partial class Progress : Window
    {
        public static string languageID = "en-EN";

        public Thread ThreadToStart { get; set; }

        public Progress()
        {
            InitializeComponent();
            ActionText.Text = "Processing services";
            Loaded += (s, e) => ThreadToStart?.Start();
        }

        public void Update(int percentage, bool starting, IServiceBase service)
        {
            ActionText.Text = (starting ? "Optimizing services" : "Processing services") + (service != null ? " " + service.Name : string.Empty);
            ActionProgress.Value = percentage;
            if (percentage == 100)
                Close();
        }
    }
}
