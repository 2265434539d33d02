using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dalrotia.Connect.Installer.Deployment;

namespace Dalrotia.Connect.Installer.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>Disposes the object when it is disposable; a failure is logged, not thrown.</summary>
        public static void SafeDispose(this object obj)
        {
            try
            {
                (obj as IDisposable)?.Dispose();
            }
            catch (Exception e)
            {
                Logger.Instance.Warn($"Dispose of {obj.GetType().Name} failed: {e.Message}");
            }
        }

        /// <summary>The object's text as JSON string content: quotes, backslashes and control characters escaped.</summary>
        public static string EscapeJson(this object obj) =>
            string.Concat(Convert.ToString(obj, CultureInfo.InvariantCulture).Select(c =>
                c == '"' || c == '\\' ? "\\" + c : c < ' ' ? $"\\u{(int)c:x4}" : c.ToString()));
    }

    public static class TaskExtensions
    {
        /// <summary>The task's result, or a TimeoutException when it takes longer than the timeout.</summary>
        [Obsolete]
        public static async Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout)
        {
            if (await Task.WhenAny(task, Task.Delay(timeout)) != task)
                throw new TimeoutException($"The operation did not complete within {timeout.TotalSeconds} seconds.");
            return await task;
        }
    }

    public static class EnumerableExtensions
    {
        /// <summary>The first element of each key, in source order.</summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            return source.Where(item => seen.Add(keySelector(item)));
        }
    }

    public static class CultureInfoExtensions
    {
        /// <summary>Language and region joined by a dash, e.g. "de-DE"; "en" for the invariant culture.</summary>
        public static string GetShortLanguageWithDash(this CultureInfo culture) =>
            string.IsNullOrEmpty(culture.Name) ? "en" : culture.Name;
    }

    public static class ProductDeploymentStateExtensions
    {
        /// <summary>Final states: no more progress comes for the product.</summary>
        public static bool IsFinished(this ProductDeploymentState state) =>
            state == ProductDeploymentState.Finished ||
            state == ProductDeploymentState.Skipped ||
            state == ProductDeploymentState.Canceled ||
            state == ProductDeploymentState.DownloadFailed ||
            state == ProductDeploymentState.InstallationFailed ||
            state == ProductDeploymentState.LicenseApplied ||
            state == ProductDeploymentState.ApplyLicenseFailed;

        /// <summary>States that the progress page shows.</summary>
        public static bool IsProgress(this ProductDeploymentState state) =>
            state == ProductDeploymentState.Started ||
            state == ProductDeploymentState.Downloading ||
            state == ProductDeploymentState.Installing ||
            state == ProductDeploymentState.ApplyLicense ||
            state == ProductDeploymentState.Canceled;

        /// <summary>
        /// The outcome of a deployment that ended in this state. A deployment stopped while still
        /// running, or whose licence failed, counts as a success when its app got installed.
        /// </summary>
        public static DeployEndType GetDeployEndType(this ProductDeploymentState state, bool wasInstalled)
        {
            switch (state)
            {
                case ProductDeploymentState.Finished:
                case ProductDeploymentState.LicenseApplied:
                    return DeployEndType.Success;
                case ProductDeploymentState.Skipped:
                    return DeployEndType.Skipped;
                case ProductDeploymentState.DownloadFailed:
                case ProductDeploymentState.InstallationFailed:
                    return DeployEndType.Error;
                case ProductDeploymentState.ApplyLicenseFailed:
                    return wasInstalled ? DeployEndType.Success : DeployEndType.Error;
                default:
                    return wasInstalled ? DeployEndType.Success : DeployEndType.Cancelled;
            }
        }
    }
}
