using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    /// <summary>
    /// This is one startup item row. NewState holds the user's pick. IsDisabled and NewStateIndex
    /// are two bound views of that same value.
    /// </summary>
    public class BootOptimizerServicesItemInfo : INotifyPropertyChanged
    {
        #region Private_Members
        private readonly Dictionary<BootStoreItemState, string> _stateNames;
        BootStoreItemState _newState;
        private readonly BootStoreItemState[] _stateMapping;

        #endregion
        #region Public_Properties

        public int Id { get; set; }

        public string Name { get; set; }

        public string Publisher { get; set; }

        public string Location { get; set; }

        public string Item { get; set; }

        public byte[] AppBitmapData { get; set; }

        public BootStoreItemState CurrentState { get; set; }

        public BootStoreItemState Advice { get; set; }

        public BootStoreItemState Preselected { get; set; }
        
        public BootStoreItemKind Kind { get; set; }

        public bool IsNew { get; set; }

        public bool IsImportant { get; set; }

        public bool IsValid { get; set; }

        public bool IsChecked { get; set; }

        public string IsDisabledTooltip { get; set; }
        
        public bool IsDisabled
        {
            get
            {
                return NewState== BootStoreItemState.Disabled;
            }
            set
            {
                if (value)
                {
                    NewState=BootStoreItemState.Disabled;
                }
                else
                {
                    // Unchecking falls back to Preselected, or to Enabled when Preselected is
                    // itself Disabled, so clearing the box never leaves the item Disabled.
                    NewState = Preselected == BootStoreItemState.Disabled ? BootStoreItemState.Enabled : Preselected;
                }
                // this is a little strange. We have three attributes (IsDisabled, NewStateIndex and NewState) that 
                // govern the display of value, thus when one of the attribute is updated, we force a refresh of the value
                // for all attributes that may be shown in UI (however, not always updating IsDisabled otherwise you can get in a loop with cirself calling the binding)
                OnPropertyChanged("NewStateIndex");
            }
        }

        public string BrokenItemDescription
        {
            get { return Localization.BrokenItemDescription; }
        }

        public bool ShowProBadge { get; set; }

        public List<Tuple<string, ICommand, string>> Commands { get; set; }

        /// <summary>
        /// A new list is built on every read. The order follows _stateMapping, so each entry's
        /// position matches the value NewStateIndex uses.
        /// </summary>
        public object States
        {
            get
            {
                int count = 0;

                List<BootOptimizerServicesStates> availableStates = new List<BootOptimizerServicesStates>();

                foreach(BootStoreItemState currState in _stateMapping)
                {
                    object stateColor;
                    bool itemRecommended = currState == Advice;

                    if (itemRecommended)
                    {
                        // The recommended state is drawn in the highlight colour. FindResource
                        // throws if the key is not found in the application resources.
                        stateColor = System.Windows.Application.Current.FindResource("GreenHighlightColor");
                    }
                    else
                    {
                        stateColor = System.Windows.Application.Current.FindResource("PrimaryBrush");
                    }

                    availableStates.Add(new BootOptimizerServicesStates()
                    {
                        Name = _stateNames[currState],
                        Color = stateColor,
                        ShowProBadge = ShowProBadge && (currState == BootStoreItemState.Removed),
                        ProBadgeText = Localization.ProBadgeText,
                        AutomationIdString = "txtStateItem_" + this.Name.GetHashCode().ToString("X8") + "_" + count++.ToString()
                    });
                }

                return availableStates;
            }
        }

        /// <summary>
        /// Returns -1 when _newState is not in this kind's mapping, for example Manual on a
        /// non-service item. The index means different states per kind: 1 is Manual for a service
        /// but Disabled otherwise.
        /// </summary>
        public int NewStateIndex
        {
            get { return System.Array.IndexOf(_stateMapping, _newState); }
            set
            {
                // The value must be a valid index into _stateMapping. Any other value, including
                // -1, throws IndexOutOfRangeException.
                this.NewState = _stateMapping[value];
                // this is a little strange. We have three attributes (IsDisabled, NewStateIndex and NewState) that 
                // govern the display of value, thus when one of the attribute is updated, we force a refresh of the value
                // for all attributes that may be shown in UI (however, not always updating NewStateIndex otherwise you can get in a loop with cirself calling the binding)
                OnPropertyChanged("IsDisabled");
            }
        }

        /// <summary>
	    ///     Returns the string id of this item (based on the name of the item). This is used to set the automation id
	    /// </summary>
	    public string AutomationIdString_CurrentState
        {
            // A null Name throws here. "X8" gives eight hex digits, so a hash of -1 becomes
            // "FFFFFFFF".
            get { return "txtCurrentState_" + this.Name.GetHashCode().ToString("X8"); }
        }

        /// <summary>
	    ///     Returns the string id of this item (based on the name of the item). This is used to set the automation id
	    /// </summary>
	    public string AutomationIdString_NewState
        {
            get
            {
                int stateIndex=0;
                // The suffix is the position of Advice, not of NewState. It stays 0 when Advice is
                // not in the mapping.
                for (int i = 0; i < _stateMapping.Length; i++)
                {
                    if (_stateMapping[i] == Advice)
                    {
                        stateIndex = i;
                        break;
                    }
                }
                return "boxNewState_" + this.Name.GetHashCode().ToString("X8") + "_" + stateIndex;
            }
        }

        public BootStoreItemState NewState
        {
            get
            {
                return _newState;
            }

            set
            {
                // Nothing happens when the value is unchanged, so setting the same state again
                // neither sends the upgrade message nor raises NewStateChanged.
                if (_newState != value)
                {
                    var oldState = _newState;
                    // The new state is stored before the upgrade message is sent, so picking
                    // Removed without Pro is not undone here.
                    _newState = value;

                    if (ShowProBadge && (value == BootStoreItemState.Removed))
                    {
                        Dalrotia.Optimizer.UI.Common.Messenger.Default.Send(new Dalrotia.Optimizer.UI.Common.ShowUpgradeNowMessage() { Origin = Dalrotia.Optimizer.UI.Common.ShowUpgradeNowMessageOrigin.BootOptimizer });
                    }

                    if (NewStateChanged != null)
                    {
                        NewStateChanged(this, oldState, _newState);
                    }
                }
            }
        }
        #endregion
        #region Events

        public event BootOptimizerServicesChangedEventHandler NewStateChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        public BootOptimizerServicesItemInfo(BootStoreItemKind kind)
        {
            ShowProBadge = false;

            // This holds all five states, so the lookup in States finds a name for every entry of
            // either mapping.
            _stateNames = new Dictionary<BootStoreItemState, string>
			              {
				              { BootStoreItemState.Enabled, Localization.BootOptimizerStateEnabled },
				              { BootStoreItemState.Manual, Localization.BootOptimizerStateManual },
				              { BootStoreItemState.Delayed, Localization.BootOptimizerStateDelayed },
				              { BootStoreItemState.Disabled, Localization.BootOptimizerStateDisabled },
				              { BootStoreItemState.Removed, Localization.BootOptimizerStateRemoved }				
			              };

            // The kind is read only here, so the list of offered states is fixed for the life of
            // the item.
            if(kind==BootStoreItemKind.Service)
            {
                _stateMapping=new [] {
                                BootStoreItemState.Enabled,
                                BootStoreItemState.Manual,
                                BootStoreItemState.Delayed,
                                BootStoreItemState.Disabled,
                                BootStoreItemState.Removed
                            };    
            }
            else
            {
                _stateMapping=new [] {
                                BootStoreItemState.Enabled,
                                BootStoreItemState.Disabled,
                                BootStoreItemState.Delayed,
                                BootStoreItemState.Removed
                            };
            }
        }

        #endregion

        #region Protected_Methods

        /// <summary>
		/// Raises PropertyChanged event if there's at least one subscriber
		/// </summary>
		/// <param name="propertyName">The property name</param>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        #endregion

    }
}
