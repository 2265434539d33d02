/*
 * Maps a bootstrapper action to its end-event name and starts tracking it asynchronously with the
 * caller's properties. Returns false without tracking when there is no tracker or the action is
 * not one of the five mapped ones. Otherwise it returns true once TrackAsync has been called,
 * which does not confirm that the event was delivered.
 */
using System.Collections.Generic;
using Dalrotia.Common.Mixpanel;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.ReportingTool.Tracking
{
    public class MatchingEndEventSender
    {
        private readonly IEventTracker _eventTracker;

        public MatchingEndEventSender(IEventTracker eventTracker)
        {
            _eventTracker = eventTracker;
        }

        public bool SendEndEvent(BootstrapperAction action, IDictionary<string, object> additionalEventProperties)
        {
            if (_eventTracker == null)
            {
                return false;
            }

            switch (action)
            {
                case BootstrapperAction.Install:
                    _eventTracker.TrackAsync("Spotlight Bootstrapper Install End", additionalEventProperties);
                    break;

                case BootstrapperAction.Uninstall:
                    _eventTracker.TrackAsync("Spotlight Bootstrapper Uninstall End", additionalEventProperties);
                    break;

                case BootstrapperAction.Repair:
                    _eventTracker.TrackAsync("Spotlight Bootstrapper Repair End", additionalEventProperties);
                    break;

                // Restructuring is reported under the "Migration End" name.
                case BootstrapperAction.Restructuring:
                    _eventTracker.TrackAsync("Spotlight Bootstrapper Migration End", additionalEventProperties);
                    break;

                case BootstrapperAction.MigrationFromAvirast:
                    _eventTracker.TrackAsync("Spotlight Bootstrapper Avirast Migration End", additionalEventProperties);
                    break;

                default:
                    // Every other action value lands here, so the caller gets false and no event
                    // is tracked.
                    return false;
            }

            return true;
        }
    }
}
