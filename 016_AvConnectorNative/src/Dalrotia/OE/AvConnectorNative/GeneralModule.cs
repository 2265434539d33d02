/*
 * Loads the general plugin from a product directory through an AvWorker and turns its native
 * version record into an AVGeneralInfo holding a build time and two dotted version strings. The
 * static GetGeneralInfo creates a module, asks the instance for the info, and disposes it in a
 * finally block, so the worker is released whether the query returns or throws. Disposal with
 * either flag disposes the worker once and sets the field to null, so repeated Dispose calls do
 * nothing further.
 */
namespace Dalrotia.OE.AvConnectorNative
{
    using System;
    using System.IO;
    using Dalrotia.OE.AvConnector.Interface;
    using System.Runtime.ExceptionServices;
    using System.Security.Permissions;

    public partial class GeneralModule : IDisposable
    {
        /// <summary>
        /// Set to null after disposal, which is how later Dispose calls know there is nothing left
        /// to release.
        /// </summary>
        private AvWorker avWorker;

        public unsafe GeneralModule(string productPath)
        {
            // Path.Combine returns the file name unchanged if it is an absolute path, so
            // productPath only acts as a prefix for relative names.
            string ccModulePath = Path.Combine(productPath, new string(NativeConstants.generalPluginDllFileName));
            avWorker = new AvWorker(ccModulePath, 1610612737, 1610612738);
        }

        /// <exception cref="AvConnectorException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        public static AVGeneralInfo GetGeneralInfo(string productPath)
        {
            // Stays null if the constructor throws, so the finally block disposes nothing and the
            // exception propagates.
            GeneralModule module = null;

            // This pattern is used to avoid the warning "Do not dispose objects multiple times".
            // part of FxCop, to disable this warning FxCop must allow an
            // exception in the following exception which changes the program logic introducing a
            // gratuitos guard variable wasDisposed and try block.
            try
            {
                module = new GeneralModule(productPath);
                return module.GetGeneralInfo();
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

        private void ReleaseDataWithFinalizer()
        {
            AvWorker tmp = this.avWorker;
            if (tmp != null)
            {
                tmp.Dispose();
                this.avWorker = null;
            }
        }

        private unsafe string FormatVersionString(GUIPLG_GENERAL_VERSIONDATA_VERSION* versionData)
        {
            if (IntPtr.Zero == (IntPtr)versionData)
            {
                return String.Empty;
            }

            return String.Format("{0}.{1}.{2}.{3}", versionData->major, versionData->minor, versionData->revision, versionData->build);
        }

        private unsafe AVGeneralInfo CreateVersionData(_GUIPLG_GENERAL_VERSIONDATA* pVersionData)
        {
            // A null record yields null instead of an AVGeneralInfo, so callers must handle a null
            // result.
            if (IntPtr.Zero == (IntPtr)pVersionData)
            {
                return null;
            }

            // The DateTime constructor throws ArgumentOutOfRangeException when a native field is
            // out of range, for example a month of 0.
            DateTime buildTime = new DateTime((int)pVersionData->buildTime.year, (int)pVersionData->buildTime.month, (int)pVersionData->buildTime.day, (int)pVersionData->buildTime.hour, (int)pVersionData->buildTime.minute, (int)pVersionData->buildTime.second);

            // These addresses point inside a non-null record, so FormatVersionString never takes
            // its empty-string branch here.
            String patchVersion = FormatVersionString(&pVersionData->patchVersion);
            String version = FormatVersionString(&pVersionData->version);
            return new AVGeneralInfo(buildTime, patchVersion, version);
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
