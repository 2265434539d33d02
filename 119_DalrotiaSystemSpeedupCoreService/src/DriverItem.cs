using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// One loaded driver or service; the text fields may come back empty.
    /// </summary>
    [Serializable]
    public class DriverItem
    {
        public string Name { get; set; }                //!< name of the driver/service
        public UInt64 LoadOrder { get; set; }                //!< load order of the driver
        public string BaseAddress { get; set; }          //!< base address of driver/service
        public long Size { get; set; }                     //!< byte size of the driver/service
        public string Publisher { get; set; }            //!< name of the publisher, might be empty
        public string Description { get; set; }          //!< description of the driver, might be empty
        public string Version { get; set; }              //!< driver/service version, might be empty
        public string Path { get; set; }                 //!< file system path, might be empty    
    }
}
