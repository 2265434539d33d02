/*
 * Serves the launcher /banners resource, which answers a read with the id of the banner or popup
 * to show. The query filter decides which question is put to the banner logic, which is obtained
 * from the factory with this repository as its argument. Writes store nothing and only raise the
 * matching repository events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;

using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IResourceRepository<BannerInformation>))]
    public class BannersRepository : BaseResourceRepository<BannerInformation>
    {
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IBannerLogic bannerLogic;

        #region Constructor
        [ImportingConstructor]
        public BannersRepository(IGlobalResourceProvider globalResourceProvider, IBannerLogicFactory bannerLogicFactory)
        {
            // The banner logic is handed this repository while it is still being constructed; the
            // provider field and the registration under launcher /banners are set up only
            // afterwards.
            this.bannerLogic = bannerLogicFactory.GetBannerLogic(this);
            this.globalResourceProvider = globalResourceProvider;
            this.RegisterResourceRepository();
        }

        private void RegisterResourceRepository()
        {
            this.globalResourceProvider.RegisterResourceRepository<BannerInformation>(this, new ResourceLocation { Host = "launcher", Path = "/banners" });
        }
        #endregion

        #region IResourceRepository
        public override List<Resource<BannerInformation>> ReadAll(string filter)
        {
            var bannerId = this.GetBannerId(filter);

            // A null or empty id from the logic yields an empty list rather than an error.
            if (string.IsNullOrEmpty(bannerId))
            {
                return new List<Resource<BannerInformation>>();
            }

            // Example: filter source=start with the logic returning b1 gives one resource with Id
            // b1, type bannerInformation and no attributes.
            var banner = new Resource<BannerInformation> { Id = bannerId, Type = "bannerInformation" };
            return new List<Resource<BannerInformation>> { banner };
        }

        private string GetBannerId(string filter)
        {
            var sourceFilter = GetFilter("source", filter);
            // A source filter takes precedence: when both source and type carry values, only the
            // source value is used.
            if (!string.IsNullOrEmpty(sourceFilter))
            {
                return this.bannerLogic.GetBannerToShow(sourceFilter);
            }

            var typeFilter = GetFilter("type", filter);
            if (!string.IsNullOrEmpty(typeFilter))
            {
                return this.bannerLogic.GetPopupToShow(typeFilter);
            }

            // Reached when neither key has a non-empty value, for example with an unrelated
            // filter; the caller gets 400 with the expected formats in the detail.
            throw new ResourceReadException(HttpStatusCode.BadRequest, new[] { new Error { Title = "Filter has wrong format", Detail = "Wrong filter: " + filter + ", filter should look like: source=<source> or type=<type>." } });
        }

        private string GetFilter(string key, string filter)
        {
            // The filter is parsed anew for each key; with duplicate keys the first matching
            // parameter wins, and an absent key yields an empty string.
            var parameters = AcpRequestParameterParser.Parse(filter);
            if (parameters.Any(f => f.Property.Equals(key)))
            {
                return parameters.First(f => f.Property.Equals(key)).Value;    
            }

            return string.Empty;
        }

        public override Resource<BannerInformation> Create(Resource<BannerInformation> resource)
        {
            // Create, Update and Delete only raise events and keep nothing; Update takes the id
            // from the resource body, and its id argument is not used.
            this.OnCreated(new CreatedEventArgs<BannerInformation>(resource.Attributes, resource.Id, resource.Type));
            return resource;
        }

        public override Resource<BannerInformation> Update(string id, Resource<BannerInformation> resource)
        {
            this.OnUpdated(new UpdatedEventArgs<BannerInformation>(resource.Attributes, resource.Id, resource.Type));
            return resource;
        }

        public override void Delete(string id)
        {
            this.OnDeleted(new DeletedEventArgs(id, "bannerInformation"));
        }
        #endregion
    }
}
