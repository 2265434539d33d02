namespace Dalrotia.SystemSpeedup.Core.Common.Library.Acp
{
    using Dalrotia.Acp;
    using Dalrotia.Acp.Extensions;
    using Dalrotia.Acp.Messages.JsonApi;
    using Dalrotia.Acp.Resources.Common;
    using System.Collections.Generic;

    /// <summary>
    /// This class takes care of the storing of quick action entries.
    /// This implementation uses no persistence and is limited to 
    /// resource entries added during the lifetime of the instance.
    /// </summary>
    public class QuickActionRepository : BaseResourceRepository<QuickAction>
    {
        private readonly List<Resource<QuickAction>> _quickActions;

        public QuickActionRepository()
        {
            this._quickActions = new List<Resource<QuickAction>>();
        }

        /// <summary>
        /// Returns all QuickActions
        /// </summary>
        /// <returns>the list of resource entries</returns>
        public override List<Resource<QuickAction>> ReadAll(string filter)
        {
            return this._quickActions;
        }

        /// <summary>
        /// No duplicate check: a second Add with the same id adds another entry, and Created fires
        /// for each.
        /// </summary>
        public void Add(string id, QuickAction quickAction)
        {
            var resourceEntry = new Resource<QuickAction> { Id = id, Type = typeof(QuickAction).GetAcpTypeName(), Attributes = quickAction };
            this._quickActions.Add(resourceEntry);
            this.OnCreated(new CreatedEventArgs<QuickAction>(quickAction, resourceEntry.Id, resourceEntry.Type));
        }

        /// <summary>
        /// Deletes the resource from the repository.
        /// </summary>
        /// <param name="id">the id of the resource to be deleted</param>
        public override void Delete(string id)
        {
            foreach (var quickAction in this._quickActions)
            {
                if (quickAction.Id == id)
                {
                    this._quickActions.Remove(quickAction);
                    this.OnDeleted(new DeletedEventArgs(quickAction.Id, typeof(QuickAction).GetAcpTypeName()));
                    // Leaving the loop right after Remove keeps the enumerator from advancing over
                    // a list that has just changed. Only the first entry with the id is removed.
                    break;
                }
            }
        }

        /// <summary>
        /// Deletes all resources from the repository.
        /// </summary>
        /// <param name="filter">A filter expression can be applied.</param>
        public override void DeleteAll(string filter)
        {
            // Deleted fires for each entry while the list is still intact; the entries are cleared
            // only afterwards.
            foreach (var quickAction in this._quickActions)
            {
                this.OnDeleted(new DeletedEventArgs(quickAction.Id, typeof(QuickAction).GetAcpTypeName()));
            }
            this._quickActions.Clear();
        }

        /// <summary>
        /// Update a existing quick action handler
        /// </summary>
        /// <param name="id">the resource id</param>
        /// <param name="quickAction">the resource</param>
        public void UpdateResource(string id, QuickAction quickAction)
        {
            // Only the first entry with this id is updated. An unknown id throws instead of adding
            // an entry.
            var resourceEntry = this._quickActions.Find(a => a.Id == id);
            if (resourceEntry == null)
            {
                throw new System.Exception("Resource not available for update");
            }

            // The attributes are replaced in place on the existing entry, so its id and type stay
            // the same.
            resourceEntry.Attributes = quickAction;

            this.OnUpdated(new UpdatedEventArgs<QuickAction>(resourceEntry.Attributes, resourceEntry.Id, resourceEntry.Type));
        }
    }
}
