/*
 * Publishes the OAuth login address as the launcher /login-urls resource. The repository registers
 * itself on construction. Each read asks the OAuth validator for the current login URI and returns
 * it as a single resource, or fails with 404 when none is available.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net;

using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IResourceRepository<LoginUrls>))]
    public class LoginUrlsRepository : BaseResourceRepository<LoginUrls>
    {
        #region Member-Variables
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IAcpOauthValidator oauthValidator;

        #endregion


        #region Constructors and Initializers
        [ImportingConstructor]
        public LoginUrlsRepository(IGlobalResourceProvider globalResourceProvider, IAcpOauthValidator oauthValidator)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.oauthValidator = oauthValidator;

            this.RegisterResource();
        }

        private void RegisterResource()
        {
            var resourceLocation = new ResourceLocation
            {
                Host = "launcher",
                Path = "/login-urls"
            };
            this.globalResourceProvider.RegisterResourceRepository(this, resourceLocation);
        }
        #endregion

        #region IResourceRepository
        public override List<Resource<LoginUrls>> ReadAll(string filter)
        {
            Uri loginUri;
            // The filter is ignored; when the validator yields no URI, the read fails with 404 and
            // no error details.
            if (!this.oauthValidator.TryGetLoginUri(out loginUri))
            {
                throw new ResourceReadException(HttpStatusCode.NotFound);
            }

            return new List<Resource<LoginUrls>>
            {
                new Resource<LoginUrls>
                {
                    // The id is the fixed string LoginUrls, so every read returns the same
                    // resource identity; the URL is the absolute form of the validator's URI.
                    Id = "LoginUrls",
                    Type = "login-urls",
                    Attributes = new LoginUrls
                    {
                        Url = loginUri.AbsoluteUri
                    }
                }
            };
        }
        #endregion
    }
}
