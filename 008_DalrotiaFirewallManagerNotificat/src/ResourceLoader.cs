/*
 * Reads an embedded resource of the assembly that contains this code into a string. It returns
 * null if no resource has that name or if reading fails.
 */
using NLog;
using System;
using System.IO;
using System.Reflection;

namespace Dalrotia.FirewallManager.NotificationManager
{
    internal class ResourceLoader
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// resourceName must be the full manifest resource name, including any namespace prefix.
        /// Callers must handle a null result.
        /// </summary>
        internal string LoadStringResource(string resourceName)
        {
            string returnValue = null;

            try
            {
                using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    // GetManifestResourceStream yields null for an unknown name, which leaves
                    // returnValue null without raising an error.
                    if (resourceStream != null)
                    {
                        using (var streamreader = new StreamReader(resourceStream))
                        {
                            returnValue = streamreader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Error reading template from ressource (" + resourceName + ") Exception: {0}", exception.Message);
                returnValue = null;
            }

            return returnValue;
        }
    }
}
