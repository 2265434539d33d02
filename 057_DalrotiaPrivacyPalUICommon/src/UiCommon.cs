// The settings-row kinds, the settings and upgrade messages, the message bus and the drive-list row that the
// settings rows (SettingsParameterInfo.cs) use; missing from the first commit, written from their callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.Common
{
    public enum SettingsParameterStyle { Checkbox, Combobox, CheckBoxEdit, Headline, Expander, Selector, DriveList, Button, PageDescription }

    /// <summary>Where an upgrade offer was opened from.</summary>
    public enum ShowUpgradeNowMessageOrigin { None, FileEncryptModulePro }

    public static class RefreshSettingsMessageName
    {
        public static string General = "General";
        public static string License = "License";
    }

    /// <summary>Asks the settings pages to reload; Name is the settings section that changed.</summary>
    public class RefreshSettingsMessage
    {
        public string Name;

        public RefreshSettingsMessage() { }

        public RefreshSettingsMessage(string name)
        {
            Name = name;
        }
    }

    public class ShowUpgradeNowMessage
    {
        public ShowUpgradeNowMessageOrigin Origin { get; set; }
    }

    /// <summary>The view models' message bus: Send hands a message to every live recipient registered for its type.
    /// An action that is the recipient's own method is kept as that method, so the registration does not keep the
    /// recipient alive.</summary>
    public class Messenger
    {
        private sealed class Registration
        {
            public WeakReference Recipient;
            public MethodInfo Method;
            public Delegate Action;
        }

        public static Messenger Default { get; } = new Messenger();

        private readonly Dictionary<Type, List<Registration>> _recipients = new Dictionary<Type, List<Registration>>();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            var own = action.Target != null && ReferenceEquals(action.Target, recipient);
            lock (_recipients)
            {
                List<Registration> list;
                if (!_recipients.TryGetValue(typeof(TMessage), out list))
                    _recipients[typeof(TMessage)] = list = new List<Registration>();
                list.Add(new Registration { Recipient = new WeakReference(recipient), Method = own ? action.Method : null, Action = own ? null : action });
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Registration> targets;
            lock (_recipients)
            {
                List<Registration> list;
                if (!_recipients.TryGetValue(typeof(TMessage), out list))
                    return;
                list.RemoveAll(r => !r.Recipient.IsAlive);
                targets = list.ToList();
            }
            foreach (var target in targets)
            {
                var recipient = target.Recipient.Target;
                if (recipient == null)
                    continue;
                if (target.Method != null)
                    target.Method.Invoke(recipient, new object[] { message });
                else
                    ((Action<TMessage>)target.Action)(message);
            }
        }
    }

    /// <summary>A setting holding a ";"-separated list of drives; Drives lists this machine's fixed drives.</summary>
    public class SettingsParameterDriveListInfo : SettingsParameterInfo
    {
        public object Drives { get; set; }

        public SettingsParameterDriveListInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.DriveList;
        }

        public void QueryDrives()
        {
            Drives = new ObservableCollection<SettingsParameterDiveListItemInfo>(DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Fixed)
                .Select(d => new SettingsParameterDiveListItemInfo(this) { Letter = d.Name, Name = d.IsReady ? d.VolumeLabel : "" }));
            Update("Drives");
        }
    }
}
