/*
 * Exposes deployment cancellation as the "launcher" resource "/deployments". The constructor
 * registers the repository with the global resource provider. A delete-all call whose filter names
 * a service id becomes a cancel call on the deployment manager. Only deletion is overridden here,
 * and the filter is checked before its first parameter is read.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.ServiceHost.Deploy;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof (IResourceRepository<ApplicationUserRelationInformation>))]
    public class DeploymentsRepository : BaseResourceRepository<ApplicationUserRelationInformation>
    {
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IDeploymentManager deploymentManager;

        [ImportingConstructor]
        public DeploymentsRepository(IGlobalResourceProvider globalResourceProvider, IDeploymentManager deploymentManager)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.deploymentManager = deploymentManager;
            // Registration runs inside the constructor, after both fields are set, so the
            // repository is reachable as soon as composition creates it.
            RegisterResourceRepository();
        }
        
        private void RegisterResourceRepository()
        {
            ResourceLocation resourcePath = new ResourceLocation() { Host = "launcher", Path = "/deployments" };
            globalResourceProvider.RegisterResourceRepository(this, resourcePath);
        }

        public override void DeleteAll(string filter)
        {
            List<AcpRequestParameter> parsedParameters = AcpRequestParameterParser.Parse(filter);
            // Validation has to come before First(), which would throw on an empty list instead of
            // producing the BadRequest error.
            CheckFilterIsValid(filter, parsedParameters);

            // Only the first parsed parameter is used. For example, filter[serviceid]=abc cancels
            // "abc", and any further parameters are ignored.
            deploymentManager.Cancel(parsedParameters.First().Value);
        }

        private void CheckFilterIsValid(string filter, List<AcpRequestParameter> parsedParameters)
        {
            // The first parameter's property must equal exactly "serviceid", and its type must be
            // an equality comparison. Anything else is rejected with HTTP 400.
            if (!parsedParameters.Any()
               || !parsedParameters.First().Property.Equals("serviceid")
               || parsedParameters.First().Type != AcpRequestParameter.ParameterType.Equals)
            {
                throw new ResourceDeleteException(HttpStatusCode.BadRequest,
                    new Error[]
                    {
                        new Error()
                        {
                            Title = "Incorrect filter declared. Filter: " + filter,
                            Detail = "Filter should look like: filter[serviceid]=<serviceid>"
                        }
                    });
            }
        }
    }
}
