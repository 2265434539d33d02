/*
 * Plain message object bundling a license response with total statistics response.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class UpdateExpiredValuesMessage 
    {
        public LicenseResponse License;

        public StatisticsGetTotalResponse Statistics;
    }
}
