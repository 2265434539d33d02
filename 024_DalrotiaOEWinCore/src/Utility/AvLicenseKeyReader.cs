/*
 * Turns the license key file at the configured path into a Base64 string, reading it through the
 * injected IO wrapper. A missing file yields null. Any exception during the existence check or the
 * read is logged at debug level and also yields null, so callers only ever get a string or null.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
    public class AvLicenseKeyReader : IAvLicenseKeyReader
    {
        private readonly string pathToKeyFile;
        private readonly ISystemIOWrapper systemIoWrapper;
        /// <summary>
        /// Created on first use, so a logger is obtained only when an exception is actually logged.
        /// </summary>
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public AvLicenseKeyReader(ISystemIOWrapper systemIoWrapper, string pathToKeyFile)
        {
            this.systemIoWrapper = systemIoWrapper;
            this.pathToKeyFile = pathToKeyFile;
        }

        public string GetBase64EncodedLicense()
        {
            try
            {
                if (!systemIoWrapper.FileExists(pathToKeyFile))
                {
                    return null;
                }

                return Convert.ToBase64String(systemIoWrapper.ReadAllBytes(pathToKeyFile));
            }
            catch (Exception exception)
            {
                logger.Value.Debug("GetBase64EncodedLicense error: " + exception, new object[0]);
            }

            return null;
        }
    }
}
