/*
 * Connects settings rows in a WPF view to a settings service. Each SettingsParameterInfo reads its
 * value lazily by Section and Key, writes changes back, raises PropertyChanged and broadcasts a
 * refresh message for its section. A license check can lock a row so that it shows ProDefault and
 * turns any edit into an upgrade prompt. Drive list items share one owning info whose Value is a
 * semicolon-separated string of drive letters, which each item's Checked adds to or removes from.
 * Subclasses change how values are stored by overriding ValueToString and StringToValue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.UI.Resources.Text;
using Localization = Dalrotia.PrivacyPal.UI.Resources.Text.Localization; // not System.Windows.Localization
using FeatureAvailable = Dalrotia.PrivacyPal.Core.Contracts.LicenseFeatureAvailable; // the contracts name it so
using Microsoft.Expression.Interactivity.Core;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.Common
{
	/// <summary>
	/// One checkbox row of a drive list; it keeps no state of its own and reads and writes the
	/// owner's shared Value string.
	/// </summary>
	public class SettingsParameterDiveListItemInfo:INotifyPropertyChanged
	{
		private readonly SettingsParameterDriveListInfo _info;

		public String Letter { get; set; }
		public String Name { get; set; }

		public SettingsParameterDiveListItemInfo(SettingsParameterDriveListInfo info)
		{
			_info = info;
		}

		public Boolean Checked
		{
			get
			{
				// Matches case-insensitively anywhere in the joined string, e.g. Value "C:\;D:\"
				// and Letter "d:\" gives true.
				return ((String)_info.Value).ToUpperInvariant().Contains(Letter.ToUpperInvariant());
			}
			set
			{
				// Rebuilds the whole list so that toggling one letter keeps the others, e.g. Value
				// "C:\" with Letter "D:\" set true becomes "C:\;D:\".
				List<String> letters = ((String)_info.Value).ToUpperInvariant().Split(';').ToList();
				if (value && (!letters.Contains(Letter.ToUpperInvariant())))
				{
					letters.Add(Letter.ToUpperInvariant());
				}
				if (!value && (letters.Contains(Letter.ToUpperInvariant())))
				{
					letters.Remove(Letter.ToUpperInvariant());
				}
				_info.Value = string.Join(";", letters);
			}
		}

		public String Caption
		{
			get
			{
				// E.g. Name "System" and Letter "c:\" give "System (C:)", since the trailing
				// separator is trimmed.
				return (String.Format("{0} ({1})", Name, Letter.ToUpperInvariant().TrimEnd(Path.DirectorySeparatorChar)));
			}
		}

	    public String ShortLetter
	    {
			get
			{
				if (!String.IsNullOrWhiteSpace(Letter))
				{
					return Letter.Substring(0, 1);
				}
				// An empty or blank Letter shows "?" instead of throwing on Substring.
				return "?";
			}	
	    }


		/// <summary>
		/// Items do not listen to the owner, so Checked refreshes in bound views only when this is
		/// called.
		/// </summary>
		public void Update()
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs("Checked"));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}

	public class SettingsParameterInfo : INotifyPropertyChanged
	{
		protected SettingsParameterStyle Style;
		protected Object _value;
		protected IUnityContainer Container;
		protected ISettingsServiceClient SettingsService;
		protected ILicenseServiceClient LicenseService;

		public Object Title { get; set; }
		public Object Description { get; set; }
		public Object Section { get; set; }
		public Object Key { get; set; }
		public Object Default { get; set; }
		public LicenseFeature ProFeature { get; set; }
		public ShowUpgradeNowMessageOrigin ProBadgeOrigin { get; set; }
		public Object ProDefault { get; set; }
		public Boolean Accessible { get; set; }
		/// <summary>
		/// When true, a row whose pro badge is visible shows ProDefault and rejects edits.
		/// </summary>
		protected Boolean NoValueChangeIfProBadgeVisible = true;

		public Object TextColor
		{
			get
			{
				if (Accessible)
				{
					return (SolidColorBrush)Application.Current.FindResource("DarkText");
				}
				return (SolidColorBrush)Application.Current.FindResource("NormalTextDisabled");
			}
		}

		public Object HasDescription
		{
			get
			{
				// Description must hold a string or null, or the cast throws.
				return !String.IsNullOrWhiteSpace((String)Description);
			}
		}


		public Object IsCheckbox
		{
			get
			{
				return Style == SettingsParameterStyle.Checkbox;
			}
		}

		public Boolean IsCombobox
		{
			get
			{
				return Style == SettingsParameterStyle.Combobox;
			}
		}

		public Boolean IsCheckboxEdit
		{
			get
			{
				return Style == SettingsParameterStyle.CheckBoxEdit;
			}
		}

		public Boolean IsHeadline
		{
			get
			{
				return Style == SettingsParameterStyle.Headline;
			}
		}

		public Boolean IsExpander
		{
			get
			{
				return Style == SettingsParameterStyle.Expander;
			}
		}

		public Boolean IsSelector
		{
			get
			{
				return Style == SettingsParameterStyle.Selector;
			}
		}

		public Boolean IsDriveList
		{
			get
			{
				return Style == SettingsParameterStyle.DriveList;
			}
		}

		public Boolean IsButton
		{
			get
			{
				return (Style == SettingsParameterStyle.Button);
			}
		}

		/// <summary>
		/// Both service clients are resolved here, so the container must have them registered
		/// before any row is built.
		/// </summary>
		public SettingsParameterInfo(IUnityContainer container)
		{
			Container = container;
			SettingsService = container.Resolve<ISettingsServiceClient>();
			LicenseService = container.Resolve<ILicenseServiceClient>();
			ProFeature = LicenseFeature.None;
			ProBadgeOrigin = ShowUpgradeNowMessageOrigin.None;
			ProDefault = default(Object);
			Accessible = true;
		}

		public Boolean ShowProBadge
		{
			get
			{
				if (ProFeature == LicenseFeature.None)
				{
					return false;
				}
				else
				{
					// The license service is queried on every read; nothing is cached.
					return LicenseService.GetFeature(new LicenseFeatureArgs() { Feature = ProFeature }).Available != FeatureAvailable.Enabled;
				}
			}
		}

		public void Update(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public String ProBadgeText
		{
			get
			{
				return Localization.ProBadgeText;
			}
		}

		/// <summary>
		/// Lets bound views re-read the badge after the license state changes; rows without a
		/// feature never raise it.
		/// </summary>
		public void UpdateProFeature()
		{
			if (ProFeature != LicenseFeature.None)
			{
				Update("ShowProBadge");
			}
		}


        public Object Value
        {
            get
            {
                // A locked row reports ProDefault without touching storage; otherwise the first
                // read loads from the service.
                if (ProDefault != null && ProFeature != LicenseFeature.None && NoValueChangeIfProBadgeVisible && ShowProBadge)
                {
                    return ProDefault;
                }
                if (_value == null)
                {
                    ReadSetting();
                }
                return _value;
            }
            set
            {
                // Object comparison is by reference, so a new string or boxed value with equal
                // content still counts as a change; null is ignored.
                if ((value != _value) && (value != null))
                {
                    // The check runs before assignment, so a rejected edit leaves _value and
                    // storage unchanged.
                    if (!ValueChangedAllowed())
                    {
                        return;
                    }
                    _value = value;
                    SaveSetting();
                    Update("Value");
                    if (!String.IsNullOrWhiteSpace((String)Section))
                    {
                        Messenger.Default.Send(new RefreshSettingsMessage((String)Section));
                    }
                }
            }
        }

        protected virtual void SaveSetting()
        {
            // A blank value is not stored; the stored value is read back into _value instead.
            if (String.IsNullOrWhiteSpace(ValueToString(Value)))
            {
                ReadSetting();
                Value = _value;
            }
            else if (SettingsService != null)
            {
                SettingsService.SetValue(new SettingsSetArgs { Section = (string)Section, Key = (string)Key, Value = ValueToString(_value) });
            }
        }

        protected virtual void ReadSetting()
        {
            if (SettingsService != null)
            {
                // IgnoreCache forces a fresh read, and Default goes through ValueToString, so it
                // must not be null in the base conversion.
                _value = StringToValue(SettingsService.GetValue(new SettingsGetArgs { Section = (string)Section, Key = (string)Key, Default = ValueToString(Default), IgnoreCache = true }).Value);
            }
        }

        /// <summary>
        /// The base conversions treat the value as a plain string; typed subclasses override both
        /// together.
        /// </summary>
        protected virtual String ValueToString(Object value)
        {
            return value.ToString();
        }

        protected virtual Object StringToValue(String value)
        {
            return value;
        }

        protected Boolean ValueChangedAllowed()
        {
            if ((ProFeature != LicenseFeature.None) && NoValueChangeIfProBadgeVisible && ShowProBadge)
            {
                // Shows the upgrade prompt instead of applying the edit.
                if ((ProBadgeCommand != null) && ProBadgeCommand.CanExecute(null))
                {
                    ProBadgeCommand.Execute(null);
                }
#pragma warning disable 612, 618
                // Raising Value makes bound controls re-read it and snap back to the locked value.
                Update("Value");
#pragma warning restore 612, 618
                return false;
            }
            return true;
        }

        /// <summary>
        /// Discards the cached value, reloads it from the service and notifies views without saving
        /// anything.
        /// </summary>
        public virtual void Reload()
	    {
			ReadSetting();
#pragma warning disable 612, 618
			Update("Value");
#pragma warning restore 612, 618
 	    }

        public ICommand ProBadgeCommand
        {
            get
            {
                // Each read builds a new command that asks for the upgrade message with this row's
                // origin.
                return new ActionCommand(() => Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ProBadgeOrigin }));
            }
        }


		public event PropertyChangedEventHandler PropertyChanged;
	}
}
