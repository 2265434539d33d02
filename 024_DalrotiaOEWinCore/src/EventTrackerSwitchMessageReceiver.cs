using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    ///   Controls whether event tracking is enabled.    
    /// </summary>
    public class EventTrackerSwitchMessageReceiver
    {
        private readonly IMessageBroker messageBroker;

        /// <summary>
        /// Controls whether event tracking is enabled.
        /// </summary>
        /// <param name="messageBroker">The message broker which notifies us when the settings are updated</param>
        public EventTrackerSwitchMessageReceiver(IMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
            // The handler is registered before the first read so that a settings update arriving
            // during construction is not missed.
            RegisterMessageHandler();

            SetEventTracking();
        }

        private void RegisterMessageHandler()
        {
            messageBroker.RegisterMessageHandler((message, session, acl) =>
                {
                    SetEventTracking();
                }, 
                "CONFIG.UPDATED", null);
        }

        private void SetEventTracking()
        {
            // Any value other than "0", including null or empty, leaves tracking enabled.
            OeMixpanelEventTracker.EventTrackerEnabled = OeSharedSettings.MixPanelTracking != "0";
        } 
    }
}
