namespace Dalrotia.OE.WinCore.Utility
{
    #region Using Directives

    using System.ServiceProcess;
    using System.Runtime.Serialization;
    #endregion

    /// <summary>
    /// The state of a Windows service.
    /// </summary>
    [DataContract(Name = @"windows-services")]
    public class WindowsServiceState
    {
        #region Properties

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status of the service.
        /// </value>
        [DataMember(Name = @"status")]
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the service name.
        /// </summary>
        /// <value>
        /// The name of the service.
        /// </value>
        [DataMember(Name = @"service_name")]
        public string ServiceName { get; set; }

        #endregion
    }
}
