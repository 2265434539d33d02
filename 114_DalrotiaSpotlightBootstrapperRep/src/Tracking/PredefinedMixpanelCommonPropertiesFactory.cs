/*
 * Supplies common event properties by calling the storage's Load on every Create call and
 * returning its result unchanged, null included.
 */
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Mixpanel;

namespace Dalrotia.Spotlight.Bootstrapper.ReportingTool.Tracking
{
    public class PredefinedMixpanelCommonPropertiesFactory : ICommonPropertiesFactory
    {
        private readonly ICommonPropertiesStorage _commonPropertiesStorage;

        public PredefinedMixpanelCommonPropertiesFactory(ICommonPropertiesStorage commonPropertiesStorage)
        {
            _commonPropertiesStorage = commonPropertiesStorage;
        }

        public IDictionary<string, object> Create()
        {
            return _commonPropertiesStorage.Load();
        }
    }
}
