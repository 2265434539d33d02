// The helpers LicenseService calls (TaskDelay, LicenseHelper, ServiceHelper; missing from GameBooster),
// shaped as PrivacyPal's (050) are.
using System;
using System.Collections.Generic;
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.CommonUtils.Launcher;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Core.Service.BackendInterfaces;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.Core.Host.Utilities
{
    public enum TaskDelayItem { Immediate = 0, ShortDelay, MediumDelay, LongDelay, Somewhen, OneDay }

    public static class TaskDelay
    {
        /// <summary>Ranges in ms, upper bound exclusive.</summary>
        private static readonly Dictionary<TaskDelayItem, Tuple<int, int>> Items = new Dictionary<TaskDelayItem, Tuple<int, int>>
        {
            { TaskDelayItem.Immediate, Tuple.Create(1000, 5000) }, { TaskDelayItem.ShortDelay, Tuple.Create(10000, 15000) },
            { TaskDelayItem.MediumDelay, Tuple.Create(300000, 420000) }, { TaskDelayItem.LongDelay, Tuple.Create(900000, 1800000) },
            { TaskDelayItem.Somewhen, Tuple.Create(2100000, 3600000) }, { TaskDelayItem.OneDay, Tuple.Create(86400000, 90000000) }
        };

        private static readonly Random Rnd = new Random();

        public static int Get(TaskDelayItem item) => Rnd.Next(Items[item].Item1, Items[item].Item2);
    }

    /// <summary>Opens the login, dashboard or buy/renew page through the launcher's named pipe.</summary>
    public class LicenseHelper
    {
        private readonly ISimpleNamedPipeClient _namedPipeClient;

        public LicenseHelper(IUnityContainer container)
        {
            _namedPipeClient = container.Resolve<ISimpleNamedPipeClient>();
        }

        /// <summary>True only when the launcher answers with the success marker.</summary>
        public bool OpenConnect(ConnectSection section, LicenseStoreBackendData license)
        {
            string page;
            switch (section)
            {
                case ConnectSection.Login: case ConnectSection.Register: page = "login"; break;
                case ConnectSection.BuyUrl: case ConnectSection.LaunchWeb: case ConnectSection.Unlock: page = license.Available() ? "renew" : "buy"; break;
                default: page = "dashboard"; break;
            }
            var pipeName = _namedPipeClient.GetPipeName("ExternalNamedPipe");
            if (!_namedPipeClient.IsPipeAvailable() || string.IsNullOrWhiteSpace(pipeName))
            {
                Log.Warning(LogModule.Licensing, "No launcher pipe available");
                return false;
            }
            var reply = _namedPipeClient.SendMessage(pipeName, "{\"c\": \"SVC.EXTERNAL.OPENWEBRESOURCE\", \"p\": {\"serviceId\": \"GameBooster\", \"section\": \"" + page + "\"}}");
            return reply != null && reply.Contains("SVC.EXTERNAL.OPENWEBRESOURCE.SUCCESS");
        }
    }
}

namespace Dalrotia.GameBooster.Core.Service.Utilities
{
    public static class ServiceHelper
    {
        /// <summary>The setting as an int, or defvalue when it is missing or not a number.</summary>
        public static int ReadSetting(ISettingsService settings, string section, string key, int defvalue)
            => int.TryParse(settings?.GetValue(new SettingsGetArgs { Section = section, Key = key, Default = defvalue.ToString() }).Value, out var value) ? value : defvalue;

        /// <summary>Stand-in for the launcher's app-status report (AME, a host service): logs the serial it would report.</summary>
        public static void UpdateAmeStatus(ISimpleNamedPipeClient pipe, IUnityContainer container, bool wait)
        {
            var serial = container.Resolve<ILicenseServiceHost>().GetLicense().Serial;
            Log.Info(LogModule.Licensing, "AME status: " + (string.IsNullOrEmpty(serial) ? "no licence" : "licensed"));
        }
    }
}
