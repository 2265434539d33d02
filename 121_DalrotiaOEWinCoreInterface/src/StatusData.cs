/*
 * Wraps a single ServiceModel.Status value for transfer, with one static property per status. Each
 * property builds a new instance on every read, so a caller can change the returned object without
 * affecting later reads. ExtendedStatusData hides Warning so that it returns its own type.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Class to transfer status data between OE.Startup and OE.CoreLib.
    /// </summary>
    [DataContract]
    public partial class StatusData
    {
        /// <summary>
        /// The only constructor here, so every instance starts with a given status; Status can
        /// still be changed later through its setter.
        /// </summary>
        public StatusData(ServiceModel.Status status)
        {
            Status = status;
        }

        public static StatusData Unknown
        {
            get { return new StatusData(ServiceModel.Status.Unknown); }
        }

        public static StatusData Idle
        {
            get { return new StatusData(ServiceModel.Status.Idle); }
        }

        public static StatusData Downloading
        {
            get { return new StatusData(ServiceModel.Status.Downloading); }
        }

        public static StatusData DownloadCanceled
        {
            get { return new StatusData(ServiceModel.Status.DownloadCanceled); }
        }

        /// <summary>
        /// Named DownloadCompleted, but built from ServiceModel.Status.DownloadComplete.
        /// </summary>
        public static StatusData DownloadCompleted
        {
            get { return new StatusData(ServiceModel.Status.DownloadComplete); }
        }

        public static StatusData DownloadError
        {
            get { return new StatusData(ServiceModel.Status.DownloadError); }
        }

        public static StatusData DownloadPending
        {
            get { return new StatusData(ServiceModel.Status.DownloadPending); }
        }

        public static StatusData InstallationError
        {
            get { return new StatusData(ServiceModel.Status.InstallationError); }
        }

        public static StatusData InstallationPending
        {
            get { return new StatusData(ServiceModel.Status.InstallationPending); }
        }

        public static StatusData Installing
        {
            get { return new StatusData(ServiceModel.Status.Installing); }
        }

        public static StatusData NotInstalled
        {
            get { return new StatusData(ServiceModel.Status.NotInstalled); }
        }

        public static StatusData RestartRequired
        {
            get { return new StatusData(ServiceModel.Status.RestartRequired); }
        }

        public static StatusData SideLoaded
        {
            get { return new StatusData(ServiceModel.Status.SideLoaded); }
        }

        public static StatusData Warning
        {
            get { return new StatusData(ServiceModel.Status.Warning); }
        }

        /// <summary>
        /// The sole DataMember in this declaration; its public setter lets a deserializer or a
        /// caller overwrite the status.
        /// </summary>
        [DataMember]
        public ServiceModel.Status Status { get; set; }
    }
}
