/*
 * Serves the launcher's "/apps" collection. The constructor registers the repository with the
 * global resource provider. ReadAll then turns a filter string into a list of app resources. The
 * filter must contain a usersid term, which picks that user's service model dictionary from
 * storage; the app information creator converts each model. Any other filter terms are applied to
 * the result afterwards, so the filter string is parsed twice, once to pull out the sid and once
 * to build the remaining filter.
 */
using Dalrotia.Acp.Resources.ConnectClient;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IResourceRepository<AppInformation>))]
    public class AppInformationRepository : BaseResourceRepository<AppInformation>
    {
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly IAppInformationCreator appInformationCreator;

        [ImportingConstructor]
        public AppInformationRepository(IGlobalResourceProvider globalResourceProvider,
            IServiceModelListStorage serviceModelListStorage, 
            IAppInformationCreator appInformationCreator)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.serviceModelListStorage = serviceModelListStorage;
            this.appInformationCreator = appInformationCreator;

            // Registration happens during construction, so the repository is reachable at
            // launcher/apps as soon as the composition container creates it.
            RegisterResourceRepository();
        }

        public override List<Resource<AppInformation>> ReadAll(string filter)
        {
            var userSid = GetUserSidFromFilter(filter);
            return GetResourceList(userSid, filter);
        }

        private string GetUserSidFromFilter(string filter)
        {
            var filterParameter = AcpRequestParameterParser.Parse(filter);
            CheckFilter(filter, filterParameter);
            // First cannot throw here because CheckFilter has already confirmed a usersid term; if
            // several are present, the first one is used.
            return filterParameter.First(f => f.Property.Equals("usersid")).Value;
        }

        private void CheckFilter(string filter, List<AcpRequestParameter> filterParameter)
        {
            // The comparison is ordinal, so only a term whose parsed property is exactly "usersid"
            // passes; anything else gets 400 Bad Request with the expected format in the detail.
            if (!filterParameter.Any(f => f.Property.Equals("usersid")))
            {
                throw new ResourceReadException(HttpStatusCode.BadRequest, new[]
                {
                    new Error
                    {
                        Title = "Filter has wrong format",
                        Detail = $"Wrong filter: {filter}, filter should look like: usersid=<userid>."
                    }
                });
            }
        }

        private List<Resource<AppInformation>> GetResourceList(string userSid, string filter)
        {
            // The dictionary keys are ignored. Each value is converted and copied into a new
            // Resource that carries only Id, Type and Attributes, and nothing runs until the
            // ToList below.
            var data = serviceModelListStorage.GetServiceModelDictionary(userSid)
                .Select(keyValue => appInformationCreator.GetAppInfoResource(keyValue.Value))
                .Select(r => new Resource<AppInformation> { Id = r.Id, Type = r.Type, Attributes = r.Attributes });

            return ApplyFilter(data, filter).ToList();
        }

        private IEnumerable<Resource<AppInformation>> ApplyFilter(IEnumerable<Resource<AppInformation>> data,
            string filter)
        {
            var requestParameters = AcpRequestParameterParser
                .Parse(filter)
                .Where(f => f.Property != "usersid");

            return AcpFilterHelper.ApplyAcpRequestFilter(data, requestParameters);
        }

        private void RegisterResourceRepository()
        {
            globalResourceProvider.RegisterResourceRepository(this, new ResourceLocation
            {
                Host = "launcher",
                Path = "/apps"
            });
        }
    }
}
