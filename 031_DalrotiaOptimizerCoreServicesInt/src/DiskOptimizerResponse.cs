/*
 * Serializable replies for the disk optimizer: the list of profiles, the type of the active
 * profile, and the state of a single profile. Each inherits Response from DefaultResponse, which
 * starts as Ok; the list and profile references start null.
 */
using System;
using System.Collections.Generic;

using Dalrotia.Optimizer.Common.Tools;

using Dalrotia.Optimizer.Core.Services.Interface;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class DiskOptimizerGetProfilesResponse : DefaultResponse
    {
        public List<DiskOptimizerProfile> Profiles { get; set; }

        public DiskOptimizerGetProfilesResponse() : base() { }
    }

    [Serializable]
    public class DiskOptimizerGetActiveProfileResponse : DefaultResponse
    {
        public DiskOptimizerProfileType ProfileType { get; set; }

        public DiskOptimizerGetActiveProfileResponse() : base() { }
    }

    [Serializable]
    public class DiskOptimizerGetProfileStateResponse : DefaultResponse
    {
        public DiskOptimizerProfile Profile { get; set; }
        public DiskOptimizerGetProfileStateResponse() : base() { }
    }
}
