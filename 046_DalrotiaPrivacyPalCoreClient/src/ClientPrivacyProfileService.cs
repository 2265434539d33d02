/*
 * Client-side proxy for the privacy profile host service. Each method hands its arguments and its
 * own reflection MethodBase to SendRequest, typed by the reply it expects. Apply,
 * ReapplyCurrentProfile and Check return the host's first reply at once. When that reply is
 * Pending, they start a background task that polls GetStatus every PollInterval until the host
 * stops answering InProgress, and then raise OnApplyFinished or OnCheckFinished. GetCurrentLevel
 * does its polling on the caller's thread and blocks it.
 */
using System;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.CommonUtils;

namespace Dalrotia.PrivacyPal.Core.Client
{
    public class ClientPrivacyProfileService : ClientBaseService, IPrivacyProfileServiceClient
    {
        /// <summary>
        /// Milliseconds slept between polls, as Thread.Sleep takes milliseconds; a host busy for
        /// one second is asked about four or five times.
        /// </summary>
        private const int PollInterval = 250;
        /// <summary>
        /// Names the host contract that matches this client, for the base class to use.
        /// </summary>
        protected override Type HostServiceType
        {
            get
            {
                return typeof(IPrivacyProfileServiceHost);
            }
        }
        /// <summary>
        /// Raised by both Apply and ReapplyCurrentProfile, carrying the RulesApplied of the last
        /// status reply.
        /// </summary>
        public event PrivacyProfileAppliedEventHandler OnApplyFinished;
        public event CurrentPrivacyProfileEventHandler OnCheckFinished;

        public DefaultResponse Apply(PrivacyProfileApplyArgs args)
        {
            Log.Verbose(LogModule.Core, "Appyling privacy profile");
            // GetCurrentMethod passes this method's own reflection info, so renaming the method
            // changes what SendRequest receives.
            DefaultResponse result = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            // Only a Pending reply starts the wait; any other reply is returned as is and
            // OnApplyFinished is not raised.
            if (result.Response == EResponse.Pending)
            {
                TaskFactory.Start("ApplyPrivacyProfile", () =>
                    {
                        Log.Verbose(LogModule.Core, "Waiting for privacy profile applied");

                        var response = GetStatus();
                        // The loop has no iteration limit and ends on any Response other than
                        // InProgress, failures included; the event then fires with that reply.
                        while (response.Response == EResponse.InProgress)
                        {
                            Thread.Sleep(PollInterval);
                            response = GetStatus();
                        }

                        Log.Verbose(LogModule.Core, "Privacy profile is applied");

                        // Skips the raise when nobody has subscribed.
                        if (null != OnApplyFinished)
                        {
                            OnApplyFinished(this, response.RulesApplied);
                        }
                    });
            }

            return result;
        }

        public DefaultResponse ReapplyCurrentProfile()
        {
            Log.Verbose(LogModule.Core, "Reappyling current privacy profile");
            // Same flow as Apply, except that no arguments are sent.
            DefaultResponse result = SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());

            if (result.Response == EResponse.Pending)
            {
                TaskFactory.Start("ReapplyCurrentProfile", () =>
                    {
                        Log.Verbose(LogModule.Core, "Waiting for current privacy profile reapplied");

                        var response = GetStatus();
                        while (response.Response == EResponse.InProgress)
                        {
                            Thread.Sleep(PollInterval);
                            response = GetStatus();
                        }

                        Log.Verbose(LogModule.Core, "Current privacy profile is reapplied");

                        if (null != OnApplyFinished)
                        {
                            OnApplyFinished(this, response.RulesApplied);
                        }
                    });
            }

            return result;
        }

        public PrivacyGetStatusResponse GetStatus()
        {
            return SendRequest<PrivacyGetStatusResponse>(MethodBase.GetCurrentMethod());
        }

        public PrivacyRulesResponse GetRules(PrivacyProfileGetArgs args)
        {
            return SendRequest<PrivacyRulesResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse Synchronize(PrivacyProfileSynchArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse Check(PrivacyProfileCheckArgs args)
        {
            Log.Verbose(LogModule.Core, "Checking current privacy profile");
            DefaultResponse result = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            if (result.Response == EResponse.Pending)
            {
                TaskFactory.Start("CheckCurrentLevel", () =>
                    {
                        Log.Verbose(LogModule.Core, "Waiting for current privacy profile checked");

                        // The status reply is dropped here; the event gets a separate
                        // GetCurrentLevel result, which polls again on its own.
                        while (GetStatus().Response == EResponse.InProgress)
                        {
                            Thread.Sleep(PollInterval);
                        }

                        PrivacyProfileResponse response = GetCurrentLevel();

                        Log.Verbose(LogModule.Core, "Current privacy profile is checked");

                        if (null != OnCheckFinished)
                        {
                            OnCheckFinished(this, response);
                        }
                    });
            }

            return result;
        }

        /// <summary>
        /// Blocks until the host reports something other than InProgress, re-sending the same
        /// request every PollInterval.
        /// </summary>
        public PrivacyProfileResponse GetCurrentLevel()
        {
            PrivacyProfileResponse response = SendRequest<PrivacyProfileResponse>(MethodBase.GetCurrentMethod());

            while (response.Response == EResponse.InProgress)
            {
                Thread.Sleep(PollInterval);
                response = SendRequest<PrivacyProfileResponse>(MethodBase.GetCurrentMethod());
            }

            return response;
        }
    }
}
