/*
 * Sends device events about boot optimization through AcpService. SendOptimizationEvent picks the
 * newest boot-restore snapshot and passes it to preparePayload. preparePayload builds a "bodata"
 * key-value fragment by plain string replacement from that snapshot's item details, and
 * TriggerSend forwards it. SendRebootEvent sends a separate event that carries only a duration.
 * Dependencies are injected as properties by Unity, and the restore service is resolved from
 * Container on each call.
 */
using System;
using System.Linq;

using Microsoft.Practices.Unity;

using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public static class DateTimeDbgStringHelper
    {
        /// <summary>
        /// The format keeps milliseconds and the UTC offset, so snapshot times in the log can be
        /// told apart and compared across time zones.
        /// </summary>
        public static string DbgStr(this DateTime d)
        {
            return d.ToString("yyyy/MM/dd-HH:mm:ss.fff(zzz)");
        }
    }


    public class BootOptimizerAI : IBootOptimizerAI
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        [Dependency]
        public IUserModeHelperBackend UserModeHelperBackend { get; set; }

        [Dependency]
        public IAcpService AcpService { get; set; }

        /// <summary>
        /// Removes the ", " separator that the item loop leaves after the last entry. A string
        /// without it, such as the empty string when there are no items, comes back unchanged.
        /// </summary>
        protected static string RemoveEndingKomma(string str)
        {
            if( !str.EndsWith( ", " ) )
                return str ;

            return str.Substring( 0, str.Length - 2 );
        }

        /// <summary>
        /// Returns null when the snapshot details fail or have no item list. With zero items it
        /// returns the fragment with an empty "app_status" array. States are written as the integer
        /// values of their enums.
        /// </summary>
        protected string preparePayload( BootRestoreSnapshot optimization)
        {
            string item_template = " { \"name\": \"{0}\", \"before\": \"{1}\", \"after\": \"{2}\" }";
            IBootRestoreServiceHost svc = Container.Resolve<IBootRestoreServiceHost>();
            var sd  = svc.GetSnapShotDetails(new BootRestoreSnapshotArgs { SnapshotId = optimization.Id });

            if (sd.Response != EResponse.SUCCESS || sd.Items == null) {
                Log.Warning(LogModule.LOG_MODULE_BOOT_OPTIMIZER, "no snapshot details - sd.Response = " + sd.Response);
                return null;
            }
            string item;
            string items_string = "";
            foreach (var bootItem in sd.Items)
            {
                item = item_template.Replace("{0}", bootItem.Title);
                item = item.Replace("{1}", ((int)bootItem.OriginalState).ToString());
                // For example, a title A with original state 0 and optimized state 2 gives ' {
                // "name": "A", "before": "0", "after": "2" }, '.
                items_string += item.Replace("{2}", ((int)bootItem.OptimizedState).ToString()) + ", ";
            }
            items_string = RemoveEndingKomma(items_string);

            string payload_template = 
                "\"bodata\": { \"app_status\": [ {0} ] }";
            return payload_template.Replace("{0}", items_string);
        }

        /// <summary>
        /// Virtual, so the send step can be replaced. A null payload, which preparePayload returns
        /// on failure, is logged and nothing is sent.
        /// </summary>
        protected virtual void TriggerSend( string payload )
        {
            if( payload == null ) {
                Log.Info(LogModule.LOG_MODULE_BOOT_OPTIMIZER, "TriggerSend no payload");
                return;
            }
            AcpService.SendDeviceEvent("optimizer_bootoptimizer_optimization", payload);
        }

        public void SendRebootEvent(uint durationInSeconds)
        {
            // The payload is a bare key-value fragment: 42 seconds gives "duration":42.
            AcpService.SendDeviceEvent("optimizer_reboot_completed", "\"duration\":"+durationInSeconds);
        }

        public void SendOptimizationEvent()
        {
            Log.Spam(LogModule.LOG_MODULE_BOOT_OPTIMIZER, "SendOptimizationEvent");

           IBootRestoreServiceHost svc = Container.Resolve<IBootRestoreServiceHost>();
           BootRestoreGetSnapshotsResponse response = svc.GetSnapshots();
           // Sorting by CreationTime descending makes the first element the newest snapshot.
           // FirstOrDefault yields null when there are no snapshots.
           BootRestoreSnapshot snapshot_i = ( from s in response.Snapshots orderby s.CreationTime descending select s ).FirstOrDefault();

           if(snapshot_i == null) {
                Log.Warning(LogModule.LOG_MODULE_BOOT_OPTIMIZER, "no snapshot");
                return;
           }
           
            string payload = preparePayload(snapshot_i);
            if(payload == null) {
                Log.Warning(LogModule.LOG_MODULE_BOOT_OPTIMIZER, "bad snapshot" );
                return;
            }

            Log.Info(LogModule.LOG_MODULE_BOOT_OPTIMIZER, "TriggerSend "+snapshot_i.CreationTime.DbgStr()+" -  data: "+payload);
            TriggerSend(payload);
        }
    }
}
