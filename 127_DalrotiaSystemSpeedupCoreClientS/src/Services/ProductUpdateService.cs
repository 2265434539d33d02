/*
 * Client proxy for product updates: Check and Install are sent over the pipe, while Disconnect and
 * StartPeriodicalCheck are answered locally without sending any request.
 */
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class ProductUpdateService : ClientPipeServiceBase, IProductUpdateService
    {
        [Dependency]
        public IUtilsService UtilsService { get; set; }

        public override System.Type ServiceRegistrationType
        {
            get { return typeof(IProductUpdateService); }
        }

        /// <summary>
        /// The registration name is passed to the base class, which puts it into the service-create
        /// request.
        /// </summary>
        public ProductUpdateService(string serviceRegistrationName) : base(serviceRegistrationName)
        {
        }

        /// <summary>
        /// Closes the base pipe connection and returns a new DefaultResponse with its fields left
        /// at their defaults.
        /// </summary>
        public DefaultResponse Disconnect()
        {
            base.Disconnect();
            return new DefaultResponse();
        }

        public ProductUpdateCheckResponse Check()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<ProductUpdateCheckResponse>();
        }

        public ProductUpdateResponse Install()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<ProductUpdateResponse>();
        }

        /// <summary>
        /// Reports Ok without contacting the host.
        /// </summary>
        public DefaultResponse StartPeriodicalCheck()
        {
            return new DefaultResponse{Response = EResponse.Ok};
        }
    }
}
