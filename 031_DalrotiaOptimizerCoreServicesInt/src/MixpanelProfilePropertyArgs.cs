/*
 * Carries one key and value pair for a profile property.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class MixpanelProfilePropertyArgs : DefaultArgs
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
