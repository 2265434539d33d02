/*
 * Implements IWinService with fixed answers. The descriptive properties return empty strings, and
 * the relationship properties return null. HasChanged always reports false. The state-changing
 * members throw NotSupportedException, and so does subscribing to PropertyChanged, so the object
 * can sit in a collection but can never be applied.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ServiceProcess;

    /// <summary>
    /// Dummy used for testing ProfileDefintionParser
    /// </summary>
    class DummyService : ServiceBase, IWinService
    {
        /// <summary>
        /// Gives the object an empty name, Stopped status and Disabled start type.
        /// </summary>
        public DummyService()
        {
            Name = "";
            Status = System.ServiceProcess.ServiceControllerStatus.Stopped;
            StartType = ServiceStartupType.Disabled;
        }
        #region IService Members

        public string Description
        {
            get { return ""; }
        }

        public string DisplayName
        {
            get { return ""; }
        }

        public string ImagePath
        {
            get { return ""; }
        }

        public string Vendor
        {
            get { return ""; }
        }

        public void Update()
        {
        }

        #endregion

        #region IServiceState Members

        /// <summary>
        /// Always reads as null, because the setter discards whatever is assigned.
        /// </summary>
        public IWinService ParentService
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns null rather than an empty dictionary, so enumerating it or adding to it throws
        /// NullReferenceException.
        /// </summary>
        public Dictionary<string, IWinService> Dependencies
        {
            get { return null; }
        }

        #endregion

        public bool HasChanged(bool permanent)
        {
            return false;
        }

        #region IWindowsServiceState Members

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Subscribing throws while unsubscribing does nothing, so a handler can never be
            // attached.
            add { throw new NotSupportedException("Dummy event setter to avoid build warnings about unused events - remove if used again"); }
            remove { }
        }

        #endregion

        #region IWindowsServiceStateSetter Members

        public void SetStatus(ServiceControllerStatus status)
        {
            throw new NotSupportedException();
        }

        public void SetStartType(ServiceStartupType startType)
        {
            throw new NotSupportedException();
        }

        public void Apply(Dictionary<string, IProfileServiceBase> lst, bool permanent)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
