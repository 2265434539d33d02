/*
 * Opens the license plugin from a product directory as an AvWorker and releases it on Dispose. The
 * class declares nothing beyond construction and disposal.
 */
namespace Dalrotia.OE.AvConnectorNative
{
    using System;
    using System.IO;
    using Dalrotia.OE.AvConnector.Interface;
    using System.Runtime.ExceptionServices;
    using System.Security.Permissions;

    public class LicenseModule : IDisposable
    {
        private AvWorker avWorker;

        /// <exception cref="AvConnectorException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        public unsafe LicenseModule(string productPath)
        {
            // The plugin file name is resolved under productPath through Path.Combine, so an
            // absolute name would ignore productPath.
            avWorker = new AvWorker(Path.Combine(productPath, new string(NativeConstants.licensePluginDllFileName)), 1610612737, 1610612738);
        }

        private void ReleaseDataWithFinalizer()
        {
            AvWorker tmp = this.avWorker;
            if (tmp != null)
            {
                tmp.Dispose();
                this.avWorker = null;
            }
        }

        /// <summary>
        /// Performs the same steps as ReleaseDataWithFinalizer, so Dispose(true) and Dispose(false)
        /// release the worker in the same way. Setting the field to null makes a second call do
        /// nothing.
        /// </summary>
        private void ReleaseDataWithoutFinalizer()
        {
            AvWorker tmp = this.avWorker;
            if (tmp != null)
            {
                tmp.Dispose();
                this.avWorker = null;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposing)
            {
                ReleaseDataWithFinalizer();
            }
            else
            {
                ReleaseDataWithoutFinalizer();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
