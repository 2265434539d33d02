/*
 * Supplies client options whose base address is the public Mixpanel API root; every Create call
 * returns a new instance.
 */
using System;
using Dalrotia.Common.Mixpanel.Mixpanel.NET;

namespace Dalrotia.Common.Mixpanel.Processing
{
    internal class MixpanelClientOptionsFactory : IMixpanelClientOptionsFactory
    {
        public MixpanelClientOptions Create()
        {
            return new MixpanelClientOptions
            {
                MixpanelUrl = new Uri("https://api.mixpanel.com/")
            };
        }
    }
}
