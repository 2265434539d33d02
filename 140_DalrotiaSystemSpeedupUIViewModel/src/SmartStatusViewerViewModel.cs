// The SMART details page's view model, declared nowhere; the disk tools board initializes it with a drive's serial number.
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class SmartStatusViewerViewModel : ViewModel2
    {
        [Dependency]
        public ISmartStatusServiceClient SmartStatusService { get; set; }

        public string DriveSerialNumber { get; private set; }
        public SmartStatus SmartStatus { get; private set; }
        public List<SmartIndicator> SmartIndicators { get; private set; }

        /// <summary>Reads the drive's detailed SMART status from the host.</summary>
        public void Initialize(string driveSerialNumber)
        {
            DriveSerialNumber = driveSerialNumber;
            var response = SmartStatusService.GetStatus(new SmartStatusGetStatusArgs { DetailedInfo = true, DriveSerialNumber = driveSerialNumber });
            SmartStatus = response.SmartStatus;
            SmartIndicators = response.SmartIndicators ?? new List<SmartIndicator>();
            Update("SmartStatus");
            Update("SmartIndicators");
        }
    }
}
