/*
 * Bindable status object for one boost option. It holds five text ids, and StatusTextId picks one
 * of them from IsActivated and CurrentState. Setting CurrentState raises the StatusTextId change
 * and derives IsProgressing from the new state. IdTooltipDisabled shows LastError in place of its
 * configured id while ErrorOccured is true. Each setter raises its change events on every set,
 * even when the value is unchanged.
 */
using System;
using System.ComponentModel;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class BoostableState : INotifyPropertyChanged
    {
        /// <summary>
        /// Active and Inactive share numbers with BoostFinished and RestoreFinished, so
        /// StatusTextId picks the finished ids for them. Ready and Boosted have no case there and
        /// give an empty string.
        /// </summary>
        public enum State
        {
            Boosting,
            BoostFinished,
            Restoring,
            RestoreFinished,
            // The names NetworkService uses.
            Ready,
            Boosted,
            // The names the RAM-disk service uses, for a finished boost and a finished restore.
            Active = BoostFinished,
            Inactive = RestoreFinished
        }

        #region Fields

        /// <summary>
        /// Starts as a text id rather than a message. It only shows, through IdTooltipDisabled,
        /// once ErrorOccured is set.
        /// </summary>
        private string _lastError = "BoostErrorUnknown";
        private string _idBoosting;
        private string _idBoostFinished;
        private string _idRestoring;
        private string _idRestoreFinished;
        private string _idNotEnabled;

        private bool _isProgressing;
        private string _statusTextId;
        private bool _isActivated;
        private bool _errorOccured;

        /// <summary>
        /// Defaults to Boosting, value 0. A new object with IsActivated true therefore shows the
        /// boosting id, but IsProgressing stays false until CurrentState is assigned.
        /// </summary>
        private State _currentState;

        #endregion

        #region Ctor

        /// <param name="idBoosting">bound to "in progress" icon and/or progressbar</param>
        /// <param name="idBoostFinished">bound to checkmark icon</param>
        /// <param name="idRestoring">bound to "in progress" icon and/or progressbar</param>
        /// <param name="idRestoreFinished">bound to cross icon</param>
        /// <param name="idNotEnabled">bound to cross icon</param>
        /// <param name="idTooltipDisabled">parameter that can be used when you want the icon do be disabled (black and white), usually used to communicate when an error occurs.</param>
        public BoostableState(string idBoosting, string idBoostFinished, string idRestoring, string idRestoreFinished, string idNotEnabled, string idTooltipDisabled = "ActivateThisOptionInSettings")
        {
            // IdTooltipDisabled is set through its property and the rest go straight into fields;
            // no change event fires during construction.
            _idBoosting = idBoosting;
            _idBoostFinished = idBoostFinished;
            _idRestoring = idRestoring;
            _idRestoreFinished = idRestoreFinished;
            this.IdTooltipDisabled = idTooltipDisabled;
            _idNotEnabled = idNotEnabled;
        }
        #endregion

        #region Propertychange handling

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for one name. Bindings then re-read that property, which for
        /// computed ones such as StatusTextId runs the getter again.
        /// </summary>
        private void Update(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Private auto-property that backs IdTooltipDisabled; setting it raises no change event.
        /// </summary>
        private string _idTooltipDisabled { get; set; }
        public string IdTooltipDisabled
        {
            get
            {
                // An error overrides the configured id. For example, with ErrorOccured true and
                // LastError never set, this returns "BoostErrorUnknown".
                if (ErrorOccured)
                    return LastError;
                return _idTooltipDisabled;
            }
            set { _idTooltipDisabled = value; }
        }

        public bool IsProgressing
        {
            get { return _isProgressing; }
            set
            {
                _isProgressing = value;
                Update("IsProgressing");
            }
        }

        public string StatusTextId
        {
            get
            {
                // Being deactivated wins over any state: with IsActivated false this returns the
                // not-enabled id, even while CurrentState is Boosting.
                if (!this.IsActivated)
                    return _idNotEnabled;
                switch (this.CurrentState)
                {
                    case State.Boosting:
                        return _idBoosting;
                    case State.BoostFinished:
                        return _idBoostFinished;
                    case State.Restoring:
                        return _idRestoring;
                    case State.RestoreFinished:
                        return _idRestoreFinished;
                    default:
                        // Ready and Boosted reach this branch and give an empty id.
                        return "";
                }
            }
        }

        public bool IsActivated
        {
            get { return _isActivated; }
            set
            {
                _isActivated = value;
                Update("IsActivated");
                // StatusTextId reads this flag first, so its change is raised as well.
                Update("StatusTextId");
            }
        }

        public string LastError
        {
            get { return _lastError; }
            set
            {
                _lastError = value;
                Update("LastError");
                // IdTooltipDisabled returns LastError while an error is flagged, so bindings to it
                // must refresh too.
                Update("IdTooltipDisabled");
            }
        }

        public bool ErrorOccured
        {
            get { return _errorOccured; }
            set
            {
                _errorOccured = value;
                Update("ErrorOccured");
                // Flipping this switches IdTooltipDisabled between LastError and the configured
                // id.
                Update("IdTooltipDisabled");
            }
        }

        public State CurrentState
        {
            // The getter is private. Other code sets the state but only sees it through
            // StatusTextId and IsProgressing.
            private get { return _currentState; }
            set
            {
                _currentState = value;
                Update("StatusTextId");
                // Only Boosting and Restoring count as in progress; every other value, Active and
                // Inactive included, sets IsProgressing to false. This assignment raises
                // IsProgressing's own change event.
                this.IsProgressing = value == State.Boosting || value == State.Restoring;
            }
        }
        #endregion
    }
}
