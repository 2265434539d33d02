namespace Dalrotia.SystemSpeedup.Core.Common.Library.Acp
{
    using System;
    using System.Collections.Generic;
    using Dalrotia.Acp;
    using Dalrotia.Acp.Extensions;
    using Dalrotia.Acp.Messages.JsonApi;
    using Dalrotia.Acp.Resources.Common;
    using ServiceStack.Text;

    /// <summary>
    /// Provides methods to create or update speedup quick action entries.
    /// </summary>
    public class QuickActionHandler
    {
        private readonly QuickActionRepository _quickActionRepository;

        /// <summary>
        /// Maps quick action id to its callback. Add and Update overwrite the entry, and a null
        /// delegate may be stored but is never invoked.
        /// </summary>
        private readonly Dictionary<string, Action<string>> _actions = new Dictionary<string, Action<string>>();

        public QuickActionHandler(QuickActionRepository quickActionRepository, OptimizerActionRepository optimizerActionRepository)
        {
            _quickActionRepository = quickActionRepository;
            // The created optimizer action's id is matched against quick action ids, so the id put
            // into the payload by CreateActionPayload is what links the two.
            optimizerActionRepository.Created +=
                (s, a) =>
                {
                    if (this._actions.ContainsKey(a.CreatedResource.Id) && _actions[a.CreatedResource.Id] != null)
                    {
                        this._actions[a.CreatedResource.Id].Invoke(a.CreatedResource.Command);
                    }
                };
        }

        /// <summary>
        /// Adds a new quick action to the repository.
        /// </summary>
        /// <param name="quickAction"></param>
        public void Add(OptimizerQuickAction quickAction)
        {
            var acpQuickAction = ToAcpQuickAction(quickAction);

            // Adding the same id twice keeps only the newest delegate, while the repository
            // appends a second entry.
            _actions[quickAction.Id] = quickAction.Action;
    
            _quickActionRepository.Add(quickAction.Id, acpQuickAction);
        }

        private QuickAction ToAcpQuickAction(OptimizerQuickAction quickAction)
        {
            // The delegate decides the shape. With one, the verb, URI and payload are fixed so the
            // action comes back to this handler; without one, the caller's own verb, URI and
            // payload are passed through.
            return quickAction.Action != null
                ? new QuickAction
                {
                    ActionPayload = CreateActionPayload(quickAction.Id, quickAction.Command),
                    Text = quickAction.Text,
                    Order = quickAction.Order,
                    ActionVerb = "POST",
                    ActionUri = "acp://speedup/optimizeractions",
                    Enabled = quickAction.Enabled,
                    Tag = quickAction.Tag
                }
                : new QuickAction
                { 
                    Enabled = quickAction.Enabled, 
                    Text = quickAction.Text, 
                    Order = quickAction.Order, 
                    ActionVerb = quickAction.ActionVerb,
                    ActionUri = quickAction.ActionUri, 
                    ActionPayload = quickAction.ActionPayload, 
                    Tag = quickAction.Tag
                };
        }

        /// <summary>
        /// Updates an existing quick action.
        /// </summary>
        /// <param name="quickAction"></param>
        public void Update(OptimizerQuickAction quickAction)
        {
            var acpQuickAction = ToAcpQuickAction(quickAction);

            _actions[quickAction.Id] = quickAction.Action;

            // UpdateResource throws when no entry has this id, and by then the delegate has
            // already been replaced.
            _quickActionRepository.UpdateResource(quickAction.Id, acpQuickAction);
        }

        private JsonObject CreateActionPayload(string id, string command)
        {
            var payload = new OptimizerAction
            {
                Command = command,
                Id = id
            };

            // Wraps the OptimizerAction in a single-resource document typed with its ACP type
            // name, then serializes and reparses it so the quick action carries it as a
            // JsonObject.
            return
             JsonObject.Parse(
                 JsonSerializer.SerializeToString(
                     new SingleResourceDocument<OptimizerAction>
                     {
                         Data = new Resource<OptimizerAction>
                         {
                             Type = typeof(OptimizerAction).GetAcpTypeName(),
                             Attributes = payload
                         }
                     }));
        }
    }
}
