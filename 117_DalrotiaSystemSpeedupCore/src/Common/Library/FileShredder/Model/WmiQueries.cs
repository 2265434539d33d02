/*
 * Wraps WMI access through System.Management. It lists every instance of a class in root\CIMV2,
 * follows associations from an object, and invokes WMI methods. The query methods are iterators,
 * so nothing runs until they are enumerated, and null entries are skipped. When print is set, each
 * object's chosen properties are logged at Spam level. Invoke logs its inputs and outputs, and on
 * failure it returns null instead of throwing.
 */
using System;
using System.Management;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model
{
    /// <summary>
    /// Static helper class for querying wmi objects.
    /// </summary>
    internal static class WmiQueries
    {
        #region Query

        public static IEnumerable<ManagementObject> GetObj(string objClass, IEnumerable<string> props, bool print)
        {
            var scope = new ManagementScope(@"root\CIMV2");
            // The class name is placed straight into the WQL text, so callers must pass a valid
            // WMI class name.
            var query = new SelectQuery("SELECT * FROM " + objClass);

            // The searcher and result collection are disposed once enumeration completes or the
            // caller disposes the enumerator, so objects yielded earlier should not be used after
            // that.
            using (var searcher = new ManagementObjectSearcher(scope, query))
            using (var objs = searcher.Get())
            {
                if (objs != null)
                {
                    foreach (ManagementObject o in objs)
                    {
                        if (o != null)
                        {
                            if (print)
                            {
                                Log.Spam(LogModule.PlatformWrapper, objClass);
                                PrintObject(o, props);
                            }
                            yield return o;
                        }
                    }
                }
            }
        }

        public static IEnumerable<ManagementObject> GetRelated(ManagementObject mObj, string objClass, IEnumerable<string> props, bool print)
        {
            // The related collection is not wrapped in using here, unlike the one in GetObj.
            var related = mObj.GetRelated(objClass);
            foreach (ManagementObject o in related)
            {
                if (o != null)
                {
                    if (print)
                    {
                        Log.Spam(LogModule.PlatformWrapper, objClass);
                        PrintObject(o, props);
                    }
                    yield return o;
                }
            }
        }

        #endregion

        #region Invoke

        public static ManagementBaseObject Invoke(ManagementObject o, string method, IDictionary<string, object> parameters)
        {
            var p = o.GetMethodParameters(method);
            foreach (var item in parameters)
            {
                // Every parameter is sent as its string form; a null value would raise
                // NullReferenceException here, outside the try.
                p[item.Key] = item.Value.ToString();
                Log.Verbose(LogModule.PlatformWrapper, (string.Format("in: {0}: {1}", item.Key, item.Value)));
            }

            try
            {
                Log.Info(LogModule.PlatformWrapper, "invoke " + method);
                // Passing null options uses WMI's default invoke options.
                var res = o.InvokeMethod(method, p, null);
                foreach (var property in res.Properties)
                {
                    Log.Verbose(LogModule.PlatformWrapper, string.Format("out: {0}: {1}", property.Name, property.Value));
                }
                return res;
            }
            catch (Exception e)
            {
                // Any failure from the call is logged and swallowed, so callers must check for a
                // null result.
                Log.Error(LogModule.PlatformWrapper, string.Format("failed: {0}", e));
            }

            return null;
        }

        #endregion

        #region Helpers

        private static void PrintObject(ManagementObject obj, IEnumerable<string> props)
        {
            if (obj == null)
            {
                return;
            }

            var strAry = new List<string>();
            foreach (var p in props)
            {
                string valStr = null;
                try
                {
                    // A property name the object lacks throws, which is ignored here; the property
                    // is then left out, as are null values.
                    valStr = obj[p]?.ToString();
                }
                catch (Exception) { }

                if (valStr != null)
                {
                    if (p == "Size" || p == "SizeRemaining")
                    {
                        // Size and SizeRemaining are byte counts shown in GB by dividing by 2^30;
                        // for example 536870912000 / 1073741824 gives 500 GB.
                        strAry.Add(string.Format("{0}: {1} GB", p, long.Parse(valStr) / (double)(1 << 30)));
                    }
                    else
                    {
                        strAry.Add(p + ": " + valStr);
                    }
                }
            }

            // All properties go into one log entry, one per line.
            Log.Spam(LogModule.PlatformWrapper, string.Join("\n", strAry));
        }

        #endregion
    }
}
