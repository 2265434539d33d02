using System.ServiceProcess;

namespace Dalrotia.SystemSpeedup.SpeedUpService
{
    /// <summary>
    /// Installer Class for the Service.
    /// </summary>
    partial class ProjectInstaller
    {
        #region Variables

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion

        /// <summary>
        /// The public service installer
        /// </summary>
        public System.ServiceProcess.ServiceInstaller serviceInstaller;

        /// <summary>
        /// The public service process installer
        /// </summary>
        public System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        // ReSharper disable InconsistentNaming
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            serviceProcessInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();

            //
            // serviceProcessInstaller
            //
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller.Password = null;
            serviceProcessInstaller.Username = null;

            //
            // serviceInstaller
            //
            serviceInstaller.Description = "Dalrotia Speedup Service";
            serviceInstaller.DisplayName = "Dalrotia Speedup Service";
            serviceInstaller.ServiceName = "SpeedupService";

            //
            // ProjectInstaller
            //
            Installers.AddRange(new System.Configuration.Install.Installer[] { serviceInstaller, serviceProcessInstaller });
        }
        // ReSharper restore InconsistentNaming
        #endregion
    }
}
