/*
 * Wraps one general status object for data-contract serialization, where it appears under the
 * member name "about".
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.SpeedupConnector.Interface
{
    [DataContract]
    public class SpeedupStatusData
    {
        public SpeedupStatusData(SpeedupGeneralStatusData generalStatus)
        {
            // Stores the argument as given; null is accepted.
            GeneralStatus = generalStatus;
        }

        [DataMember(Name = "about")]
        public SpeedupGeneralStatusData GeneralStatus { get; set; }
    }
}
