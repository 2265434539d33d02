/*
 * Command strings for starting a Speedup trial scan and for its success and error replies. A
 * lazily built list pairs each command with the Message type of its payload.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface.Speedup
{
    public static class SpeedupTrialScanMessages
    {
        public const string SpeedupTrialScanStart = "SVC.SPEEDUP.TRIAL_SCAN.START";
        public const string SpeedupTrialScanStartSuccess = "SVC.SPEEDUP.TRIAL_SCAN.START.SUCCESS";
        public const string SpeedupTrialScanStartError = "SVC.SPEEDUP.TRIAL_SCAN.START.ERROR";

        private static List<MessageDescriptor> messageDescriptors;
        public static List<MessageDescriptor> MessageDescriptors
        {
            get
            {
                // Built on first access and cached, so later reads return the same list instance.
                // Unlike CommunicatorMessages, every constant here has an entry, each with its own
                // payload type.
                return messageDescriptors ?? (messageDescriptors =
                    new List<MessageDescriptor>()
                    {
                        new MessageDescriptor(SpeedupTrialScanStart, typeof (Message<SpeedupTrialScanStartPayload>)),
                        new MessageDescriptor(SpeedupTrialScanStartSuccess, typeof (Message<SpeedupTrialScanStartSuccessPayload>)),
                        new MessageDescriptor(SpeedupTrialScanStartError, typeof (Message<SpeedupTrialScanStartErrorPayload>)),
                    });
            }
        }
    }
}
