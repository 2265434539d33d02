/*
 * Carries event data about a change to an exclusion list: the ExclusionType involved, whether an
 * item was added or deleted or the list was updated, and a payload. The constructor sets all three
 * values, and the read-only properties expose them.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
    public enum ListAction
    {
        AddItem,
        DelItem,
        Update
    }

    public class ListChangedEventArgs : EventArgs
    {
        private readonly ExclusionType exclusionType;
        private readonly ListAction listAction;
        /// <summary>
        /// Typed as object, so handlers must cast it to whatever type the code raising the event
        /// passed.
        /// </summary>
        private readonly object data;

        public ListChangedEventArgs(ExclusionType exclusionType, ListAction listAction, object data)
        {
            this.exclusionType = exclusionType;
            this.listAction = listAction;
            this.data = data;
        }

        public ExclusionType ExclusionType
        {
            get { return exclusionType; }
        }

        public ListAction ListAction
        {
            get { return listAction; }
        }

        public object Data
        {
            get { return data; }
        }
    }
}
