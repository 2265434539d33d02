/*
 * Serves the launcher's /specialactions location by returning one resolved special action for one
 * user's service. ReadAll parses the filter into parameters and requires one equality condition
 * each for userSid, serviceId and actionId. It then looks up the service model for that user and
 * service, and returns the single matching action wrapped in an open_actions resource. The
 * repository registers itself with the global resource provider during construction.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IResourceRepository<OpenActionData>))]
    public class SpecialActionsRepository : BaseResourceRepository<OpenActionData>
    {
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IServiceModelListStorage serviceModelListStorage;

        [ImportingConstructor]
        public SpecialActionsRepository(IGlobalResourceProvider globalResourceProvider, IServiceModelListStorage serviceModelListStorage)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.serviceModelListStorage = serviceModelListStorage;
            RegisterResourceRepository();
        }

        public override List<Resource<OpenActionData>> ReadAll(string filter)
        {
            var requestParameters = AcpRequestParameterParser.Parse(filter);
            // Single throws when a parameter is missing or appears twice with the equal operator,
            // so the filter needs each of the three keys exactly once; conditions on these keys
            // with other operators are ignored.
            var userSid = requestParameters.Single(p => p.Property == "userSid" && p.Operator == AcpRequestParameter.OperatorType.Equal).Value;
            var serviceId = requestParameters.Single(p => p.Property == "serviceId" && p.Operator == AcpRequestParameter.OperatorType.Equal).Value;
            var actionId = requestParameters.Single(p => p.Property == "actionId" && p.Operator == AcpRequestParameter.OperatorType.Equal).Value;

            var service = this.serviceModelListStorage.GetServiceModel(userSid, serviceId);

            // Single again: no action with this id, or two of them, raises an exception instead of
            // returning an empty list.
            var result = service.GetResolvedSpecialActions().Single(a => a.Id == actionId);

            return new List<Resource<OpenActionData>>
            {
                new Resource<OpenActionData>
                {
                    Type = "open_actions",
                    Attributes = result
                }
            };
        }

        private void RegisterResourceRepository()
        {
            globalResourceProvider.RegisterResourceRepository(
                this,
                new ResourceLocation { Host = "launcher", Path = "/specialactions" });
        }
    }
}
