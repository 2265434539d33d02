/*
 * Data contract named bannerInformation, holding an action string and a Created string.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name = "bannerInformation")]
    public class BannerInformation
    {
        [DataMember(Name = "action")]
        public string Action { get; set; }

        /// <summary>
        /// Has no DataMember, so data-contract serialization skips it.
        /// </summary>
        public string Created { get; set; }
    }
}
