/*
 * Reports whether the COM class with a fixed CLSID can be created, and if not, looks for
 * Speedup.dll next to the running assembly and can optionally register it silently with regsvr32.
 * Every failure path is logged and mapped to a ComLibraryState value.
 */
using System;
using System.IO;
using System.Reflection;

using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public class InfrastructureChecker
    {
        public static ComLibraryState CheckSpeedupInterface(bool tryToRegister = false)
        {
            Type clsid = Type.GetTypeFromCLSID(Guid.Parse("{3A900F88-F0C1-4D98-A7A9-9C70880567C3}"), true);   // we don't know the instance is registered or not, so we use: GetTypeFromCLSID.
            try
            {
                // Creating an instance is the real test of registration, and any exception falls
                // through to the file checks instead of escaping.
                Activator.CreateInstance(clsid);
                return ComLibraryState.Registered;
            }
            catch (Exception)
            {
            }

            string executingAssemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (null == executingAssemblyDirectory)
            {
                Log.Error(LogModule.Common, "Error: can't get assembly path.");
                return ComLibraryState.Unknown;
            }

            string fullPathName = Path.Combine(executingAssemblyDirectory, "Speedup.dll");
            if (!File.Exists(fullPathName))
            {
                Log.Error(LogModule.Common, "Error: speedup.dll is not found");
                return ComLibraryState.NotFound;
            }

            if (tryToRegister)
            {
                string comSpecPath = Environment.ExpandEnvironmentVariables("%ComSpec%");
                if (!File.Exists(comSpecPath))
                {
                    Log.Error(LogModule.Common, "Error: can't get ComSpec path.");
                    return ComLibraryState.Unknown;
                }

                // The /s switch suppresses regsvr32 dialogs, and the exit code is not examined:
                // success is judged only by retrying instantiation below.
                ProcessLauncher.StartAndWait(comSpecPath, string.Format("/c regsvr32.exe /s \"{0}\"", fullPathName));

                try
                {
                    Activator.CreateInstance(clsid);
                    return ComLibraryState.Registered;
                }
                catch (Exception)
                {
                    Log.Error(LogModule.Common, "Error: registration attempt failed");
                    return ComLibraryState.NotRegistered;
                }
            }

            // Reached when the DLL exists but registration was not requested.
            Log.Error(LogModule.Common, "Error: speedup.dll is not registered");
            return ComLibraryState.NotRegistered;
        }
    }
}
