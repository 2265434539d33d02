/*
 * Sets the SystemComponent DWORD on every uninstall entry matched by a fixed detection
 * description. A factory binds each description to the shared key processor.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Registration
{
    using Configuration;
    using Logging;
    using DryIocAttributes;

    public class UninstallSystemComponentSetter : IUninstallSystemComponentSetter
    {
        private readonly UninstallKeyDetectionInfo _info;
        private readonly IUninstallKeyProcessor _keyProcessor;

        private readonly ILogger _logger = LoggerFactory.GetLogger<UninstallSystemComponentSetter>();

        public UninstallSystemComponentSetter(UninstallKeyDetectionInfo info, IUninstallKeyProcessor keyProcessor)
        {
            _info = info;
            _keyProcessor = keyProcessor;
        }

        public void SetSystemComponentValue(bool isSystemComponent)
        {
            _keyProcessor.Process(_info, (info, operations) =>
            {
                // True is written as 1 and false as 0, on each matching key in turn. Process does
                // not examine the returned flag, so a failed write is logged and the keys after it
                // are still handled.
                if (!operations.SetDwordValue(info, "SystemComponent", isSystemComponent ? 1 : 0))
                {
                    _logger.Error($"Failed to set SystemComponent value to {isSystemComponent}.");
                    return false;
                }

                return true;
            });
        }
    }

    [ExportEx(typeof(IUninstallSystemComponentSetterFactory))]
    public class UninstallSystemComponentSetterFactory : IUninstallSystemComponentSetterFactory
    {
        private readonly IUninstallKeyProcessor _keyProcessor;

        public UninstallSystemComponentSetterFactory(IUninstallKeyProcessor keyProcessor)
        {
            _keyProcessor = keyProcessor;
        }

        /// <summary>
        /// Each call gives a new setter bound to this description, all sharing the same processor.
        /// </summary>
        public IUninstallSystemComponentSetter Create(UninstallKeyDetectionInfo detectionInfo)
        {
            return new UninstallSystemComponentSetter(detectionInfo, _keyProcessor);
        }
    }
}
