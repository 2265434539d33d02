/*
 * Reply carrying a list of directory paths, the result type of IGameService.GetInstallLocations.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class DirsResponse : DefaultResponse
    {
        public List<string> Dirs { get; set; }
    }
}
