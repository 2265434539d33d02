/*
 * Event data for a change to an exclusion list, carrying the exclusion type it concerns, the
 * action taken and an untyped payload, all set once in the constructor and read back through
 * getters.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
    public partial class ListChangedEventArgs : EventArgs
    {
        public ListChangedEventArgs(ExclusionType exclusionType, ListAction listAction, object data)
        {
            this.exclusionType = exclusionType;
            this.listAction = listAction;
            this.data = data;
        }
    
        public ExclusionType ExclusionType
        {
            get
            {
                return exclusionType;
            }
        }
    
        public ListAction ListAction
        {
            get
            {
                return listAction;
            }
        }

        /// <summary>
        /// Typed as object, so handlers must cast it to whatever type the raiser passed; the
        /// constructor does not check it for null.
        /// </summary>
        public object Data
        {
            get
            {
                return data;
            }
        }
    }
}
