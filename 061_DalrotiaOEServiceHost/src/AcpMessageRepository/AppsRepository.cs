/*
 * Serves one user's app list as read-only resources at path /apps on host launcher. The
 * constructor registers the repository with the global resource provider. ReadAll parses the
 * filter and demands a usersid parameter. It turns each value of that user's service model
 * dictionary into an app resource through the app information creator. It then narrows the result
 * with the remaining filter parameters.
 */
namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Net;

    using Dalrotia.Acp;
    using Dalrotia.Acp.Messages.JsonApi;
    using Dalrotia.OE.WinCore.AcpMessageProvider;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

    [Export(typeof(IResourceRepository<AppDetailInformation>))]
    public class AppsRepository : BaseResourceRepository<AppDetailInformation>
    {
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly IAppInformationCreator appInformationCreator;

        [ImportingConstructor]
        public AppsRepository(
            IGlobalResourceProvider globalResourceProvider, 
            IServiceModelListStorage serviceModelListStorage,
            IAppInformationCreator appInformationCreator)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.serviceModelListStorage = serviceModelListStorage;
            this.appInformationCreator = appInformationCreator;

            this.RegisterResourceRepository();
        }

        /// <summary>
        /// The filter is parsed twice: once here for the user sid, and once in ApplyFilter for the
        /// other criteria. For example, usersid=S1 plus one more parameter reads user S1's models
        /// and filters them by that one parameter.
        /// </summary>
        public override List<Resource<AppDetailInformation>> ReadAll(string filter)
        {
            string userSid = this.GetUserSidFromFilter(filter);
            return this.GetResourceList(userSid, filter);
        }

        private string GetUserSidFromFilter(string filter)
        {
            var filterParameter = AcpRequestParameterParser.Parse(filter);
            this.CheckFilter(filter, filterParameter);
            // First cannot fail here because CheckFilter has already thrown when usersid is
            // missing; when several usersid entries are given, the first one wins.
            string userSid = filterParameter.First(f => f.Property.Equals("usersid")).Value;
            return userSid;
        }

        private void CheckFilter(string filter, List<AcpRequestParameter> filterParameter)
        {
            // A missing usersid is answered with a BadRequest ResourceReadException whose detail
            // quotes the filter text received.
            if (!filterParameter.Any(f => f.Property.Equals("usersid")))
            {
                throw new ResourceReadException(
                    HttpStatusCode.BadRequest, 
                    new Error
                        {
                            Title = "Filter has wrong format",
                            Detail = "Wrong filter: " + filter + ", filter should look like: usersid=<userid>."
                        });
            }
        }

        private List<Resource<AppDetailInformation>> GetResourceList(string userSid, string filter)
        {
            // ToList takes the dictionary entries as they stand now, while the Select stays lazy
            // and runs only when ApplyFilter's result is materialised.
            var data = serviceModelListStorage.GetServiceModelDictionary(userSid).ToList()
                .Select(keyValue => this.appInformationCreator.GetAppInfoResource(keyValue.Value));
            return this.ApplyFilter(data, filter).ToList();
        }

        private IEnumerable<Resource<AppDetailInformation>> ApplyFilter(IEnumerable<Resource<AppDetailInformation>> data, string filter)
        {
            // usersid is removed so it is not applied as an attribute filter to the app resources.
            var filterList = AcpRequestParameterParser.Parse(filter).Where(f => f.Property != "usersid");
            return AcpFilterHelper.ApplyAcpRequestFilter(data, filterList);
        }

        private void RegisterResourceRepository()
        {
            this.globalResourceProvider.RegisterResourceRepository(
                this,
                new ResourceLocation
                    {
                        Host = "launcher",
                        Path = "/apps"
                    });
        }
    }
}
