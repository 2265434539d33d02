namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    using System;
    using System.ServiceProcess;
    using Dalrotia.SystemSpeedup.Core.Common.Library;

    /// <summary>
    /// Represents a Windows service
    /// </summary>
    class ServiceBase : IServiceBase
    {
        /// <summary>
        /// The name of the service.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// True if this instance and the given services have any difference, use this
        /// check if s is considered to be the 'newer' state. 
        /// </summary>
        public virtual bool IsDifferent(IServiceBase s, bool permanent)
        {
            if (!this.Name.Equals(s.Name, StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (!this.Status.Equals(s.Status))
                return true;

            if (permanent && !this.StartType.Equals(s.StartType))
                return true;

            return false;
        }

        /// <summary>
        /// The service status (.e.g running, stopped...)
        /// </summary>
        public virtual ServiceControllerStatus Status { get; internal set; }

        /// <summary>
        /// The service startup type
        /// </summary>
        public virtual ServiceStartupType StartType { get; internal set; }

        public override string ToString()
        {
            return "P(" + Name + "," + Status + "," + StartType + ")";
        }

        /// <summary>
        /// Restore format is Name;StartType;Status.
        /// </summary>
        public String ToRestoreString()
        {
            String retVal = this.Name + ";" + this.StartType.ToString() + ";" + this.Status.ToString();
            Log.Info(LogModule.ProfileLog, retVal, false);
            return retVal;
        }
    }
}
