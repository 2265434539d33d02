using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Status data that also carries a message id for warnings and download errors.
    /// </summary>
    [DataContract]
    public class ExtendedStatusData : StatusData
    {
        /// <summary>
        /// Without a message id the value -1 is stored, meaning none is set.
        /// </summary>
        public ExtendedStatusData(ServiceModel.Status status) : this(status, -1)
        {
        }

        public ExtendedStatusData(ServiceModel.Status status, int statusMessageId) : base(status)
        {
            StatusMessageId = statusMessageId;
        }

        /// <summary>
        /// Hides StatusData.Warning so that calls made through this type return the extended form.
        /// </summary>
        public new static ExtendedStatusData Warning
        {
            get { return new ExtendedStatusData(ServiceModel.Status.Warning, -1); }
        }

        /// <summary>
        /// The message ID that is set if the status is set to
        /// <see cref="ServiceModel.Status.Warning"/> or
        /// <see cref="ServiceModel.Status.DownloadError"/>.
        /// </summary>
        [DataMember]
        public int StatusMessageId { get; set; }
    }
}
