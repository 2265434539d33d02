using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Dalrotia.SystemSpeedup.SpeedUpService
{
    /// <summary>
    /// Installer Class for the Service.
    /// </summary>
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectInstaller"/> class.
        /// </summary>
        public ProjectInstaller()
        {
            // Creates the service and process installers and registers them, so installing this
            // assembly records the service under the name "SpeedupService" running as LocalSystem.
            InitializeComponent();
        }
    }
}
