/*
 * Asks a native web guard plugin for its running state and maps the numeric code to an
 * AvModuleStatus. An AvWorker is opened on either a module path the caller supplies or a fixed
 * plugin file name under the product directory. The static GetStatus wraps creation, query and
 * disposal, so the worker is freed in a finally block. Dispose with either flag releases the
 * worker once and clears the field, so later calls do nothing.
 */
namespace Dalrotia.OE.AvConnectorNative
{
    using System;
    using System.IO;
    using Dalrotia.OE.AvConnector.Interface;
    using System.Runtime.ExceptionServices;
    using System.Security.Permissions;

    public partial class WebGuardModule : IDisposable
    {
        /// <summary>
        /// Null once disposed, and every release path checks for null before disposing.
        /// </summary>
        private AvWorker avWorker;

        /// <summary>
        /// Takes an unsigned code, so negative values cannot arrive. Codes 1 to 4 give started,
        /// paused, stopped and initializing, and anything else, such as 0 or 7, gives
        /// AvModuleUnknown.
        /// </summary>
        private AvModuleStatus TranslateStatus(uint status)
        {
            switch (status)
            {
                case 1:
                {
                    return AvModuleStatus.AvModuleStarted;
                }
                case 2:
                {
                    return AvModuleStatus.AvModulePaused;
                }
                case 3:
                {
                    return AvModuleStatus.AvModuleStopped;
                }
                case 4:
                {
                    return AvModuleStatus.AvModuleInitializing;
                }
                default:
                {
                    return AvModuleStatus.AvModuleUnknown;
                }
            }
        }

        /// <exception cref="AvConnectorException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        public WebGuardModule(string productPath, string ccModulePath)
        {
            // An absolute ccModulePath is used as it stands, because Path.Combine drops
            // productPath in that case.
            avWorker = new AvWorker(Path.Combine(productPath, ccModulePath), 1610612737, 1610612738);
        }

        /// <exception cref="AvConnectorException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        public unsafe WebGuardModule(string productPath)
        {
            avWorker = new AvWorker(Path.Combine(productPath, new string(NativeConstants.wgPluginDllFileName)), 1610612737, 1610612738);
        }

        /// <exception cref="AvConnectorException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        public static AvModuleStatus GetStatus(string productPath)
        {
            // Remains null when the constructor throws, so the finally block skips Dispose and the
            // exception propagates.
            WebGuardModule module = null;

            // This pattern is used to avoid the warning "Do not dispose objects multiple times".
            // part of FxCop, to disable this warning FxCop must allow an
            // exception in the following exception which changes the program logic introducing a
            // gratuitos guard variable wasDisposed and try block.
            try
            {
                module = new WebGuardModule(productPath);
                // The query result reaches the caller only after the finally block has disposed
                // the module.
                return module.GetStatus();
            }
            finally
            {
                if (module != null)
                {
                    module.Dispose();
                }
            }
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

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(Boolean disposing)
        {
            // Both branches release the worker in the same way, so callers get the same cleanup
            // from either flag.
            if (!disposing)
            {
                ReleaseDataWithFinalizer();
            }
            else
            {
                AvWorker tmp = this.avWorker;
                if (tmp != null)
                {
                    tmp.Dispose();
                    this.avWorker = null;
                }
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
