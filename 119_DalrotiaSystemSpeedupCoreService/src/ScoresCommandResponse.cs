/*
 * Serializable response pairing a scores command result with an integer score.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class ScoresCommandResponse : DefaultResponse
    {
        public ScoresCommandResult Result { get; set; }
        public int Score { get; set; }
    }
}
