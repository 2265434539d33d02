/*
 * Returns the entries of the __COMPAT_LAYER environment variable, split on single spaces and read
 * from the current process's start info, or an empty array when the variable is absent or null.
 */
using System;
using System.Diagnostics;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(ICompatibilityModeProvider))]
    public class CompatibilityModeProvider : ICompatibilityModeProvider
    {
        public string[] GetCurrentProcessCompatibilityMode()
        {
            var compatibilityModeArray = new string[0];
            using (var currentProcess = Process.GetCurrentProcess())
            {
                var environmentVariables = currentProcess.StartInfo.EnvironmentVariables;
                if (environmentVariables.ContainsKey("__COMPAT_LAYER") && environmentVariables["__COMPAT_LAYER"] != null)
                {
                    // A value such as "A  B" with two spaces yields three entries, the middle one
                    // empty.
                    compatibilityModeArray = environmentVariables["__COMPAT_LAYER"].Split(' ');
                }
            }
            return compatibilityModeArray;
        }
    }
}
