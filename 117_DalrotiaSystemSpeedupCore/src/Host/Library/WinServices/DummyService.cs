/*
 * Implements IWinService on top of ServiceBase with fixed values: every text property is empty,
 * the status is Stopped, the start type is Disabled, there is no parent and no dependency
 * dictionary, and HasChanged always reports false. Every mutating call throws
 * NotSupportedException, so the object can only be read.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using ServiceStack.Text;
using System.Windows;
using System.ComponentModel;

namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    internal class DummyService : ServiceBase, IWinService
    {
        /// <summary>
        /// These values are set once here and never change afterwards, because every setter below
        /// throws or discards its input.
        /// </summary>
        public DummyService()
        {
            this.Name = "";
            this.Status = ServiceControllerStatus.Stopped;
            this.StartType = global::Dalrotia.SystemSpeedup.Core.Host.Library.WinServices.ServiceStartupType.Disabled;
        }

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
        { }

        /// <summary>
        /// The setter ignores the assigned value, so reading ParentService after assigning it still
        /// returns null.
        /// </summary>
        public IWinService ParentService
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// This returns null rather than an empty dictionary, so callers that enumerate it must
        /// check for null first.
        /// </summary>
        public Dictionary<string,IWinService> Dependencies
        {
            get { return null; }
		}

		public bool HasChanged (bool permanent)
		{
            return false;
		}

        /// <summary>
        /// Attaching a handler throws, while removing one is accepted and does nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                throw new NotSupportedException("Dummy event setter to avoid build warnings about unused events - remove if used again");
            }
            remove
            { }
        }

        /// <summary>
        /// SetStatus, SetStartType and Apply all throw, so code that iterates IWinService instances
        /// to change them fails on this type.
        /// </summary>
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
    }
}
