/*
 * Argument for sending an analytics event, naming its section.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class MixpanelSendEventArgs
    {
        public string Section { get; set; }
    }
}
