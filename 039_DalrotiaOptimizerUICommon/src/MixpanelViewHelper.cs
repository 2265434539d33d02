/*
 * Static holder for one shared Mixpanel service client. It is null until some code assigns it
 * through MixpanelService, and every reader sees the last value set.
 */
using System.Windows;
using System.Windows.Controls;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.UI.Common
{
    public static class MixpanelViewHelper
    {
        private static IMixpanelServiceClient _mixpanelService = null;

        public static IMixpanelServiceClient MixpanelService
        {
            get
            {
                return _mixpanelService;
            }
            set
            {
                _mixpanelService = value;
            }
        }
    }
}
