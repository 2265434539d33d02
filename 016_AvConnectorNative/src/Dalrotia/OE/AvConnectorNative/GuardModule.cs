/*
 * Asks a native guard plugin for its running state and turns the numeric code into an
 * AvModuleStatus. The constructors open an AvWorker on a file under the product directory, using
 * either a module path the caller supplies or a fixed plugin file name. The static GetStatus
 * creates a module, queries it, and disposes it in a finally block, so the worker is released even
 * when the query throws. Both Dispose paths release the worker once and set the field to null.
 */
namespace Dalrotia.OE.AvConnectorNative
{
    using System;
    using System.IO;
    using Dalrotia.OE.AvConnector.Interface;
    using System.Runtime.ExceptionServices;
    using System.Security.Permissions;

    public partial class GuardModule : IDisposable
    {
        private AvWorker avWorker;

        /// <exception cref="AvConnectorException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        public GuardModule(string productPath, string ccModulePath)
        {
            // ccModulePath is joined to productPath, but an absolute ccModulePath is used as it
            // stands.
            avWorker = new AvWorker(Path.Combine(productPath, ccModulePath), 1610612737, 1610612738);
        }

        /// <exception cref="AvConnectorException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        public unsafe GuardModule(string productPath)
        {
            avWorker = new AvWorker(Path.Combine(productPath, new string(NativeConstants.guardPluginDllFileName)), 1610612737, 1610612738);
        }

        /// <summary>
        /// Codes 1 to 4 map to started, paused, stopped and initializing. Every other value,
        /// including 0 and negatives, gives AvModuleUnknown, so a code of 5 reads as unknown and
        /// raises no error.
        /// </summary>
        private AvModuleStatus TranslateStatus(int status)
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

        private void ReleaseDataWithFinalizer()
        {
            AvWorker tmp = this.avWorker;
            if (tmp != null)
            {
                tmp.Dispose();
                this.avWorker = null;
            }
        }

        /// <exception cref="AvConnectorException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        public static AvModuleStatus GetStatus(string productPath)
        {
            // Stays null if the constructor throws, in which case nothing is disposed and the
            // exception reaches the caller.
            GuardModule module = null;

            // This pattern is used to avoid the warning "Do not dispose objects multiple times".
            // part of FxCop, to disable this warning FxCop must allow an
            // exception in the following exception which changes the program logic introducing a
            // gratuitos guard variable wasDisposed and try block.
            try
            {
                module = new GuardModule(productPath);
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

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(Boolean disposing)
        {
            // Both branches do the same work, so the flag does not change what is released.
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

            // Runs only after Dispose(true) completes, so if that call throws, finalization is not
            // suppressed.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
