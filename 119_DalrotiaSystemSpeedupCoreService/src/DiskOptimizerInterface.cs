/*
 * Responses for disk optimizer profiles: the full list, the active profile type, or one profile's
 * state. The explicit constructors only chain to DefaultResponse, so they add nothing beyond
 * Response starting Ok and Profiles staying null.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class DiskOptimizerGetProfilesResponse : DefaultResponse
    {
        public List<DiskOptimizerProfile> Profiles { get; set; }
        
        public DiskOptimizerGetProfilesResponse()
            : base()
        {
        }
    }

    [System.Serializable]
    public class DiskOptimizerGetActiveProfileResponse : DefaultResponse
    {
        public DiskOptimizerProfileType ProfileType { get; set; }

        public DiskOptimizerGetActiveProfileResponse() : base()
        {
        }
    }

    [System.Serializable]
    public class DiskOptimizerGetProfileStateResponse : DefaultResponse
    {
        public DiskOptimizerProfile Profile { get; set; }
    }
}
