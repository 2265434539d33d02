/*
 * Handles commands posted as Actions resources. The constructor registers the repository with the
 * global resource provider under host "launcher" and path "/actions", and Create dispatches on the
 * resource's Command attribute. Each recognised command causes one side effect, either through an
 * injected handler or through shared settings, and then the same resource is returned unchanged.
 * Any other command is rejected.
 */
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.ServiceHost.SpotlightRollout;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using System;
using System.ComponentModel.Composition;
using System.Net;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IResourceRepository<Actions>))]
    public class ActionsRepository : BaseResourceRepository<Actions>
    {
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IKeepConnectionOpenHandler keepConnectionOpenHandler;
        private readonly ISpotlightRolloutWorkflow spotlightRolloutWorkflow;

        [ImportingConstructor]
        public ActionsRepository(IGlobalResourceProvider globalResourceProvider, IKeepConnectionOpenHandler keepConnectionOpenHandler, ISpotlightRolloutWorkflow spotlightRolloutWorkflow)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.keepConnectionOpenHandler = keepConnectionOpenHandler;
            this.spotlightRolloutWorkflow = spotlightRolloutWorkflow;
            // Registration happens during construction, after all three dependencies are assigned,
            // so the repository is reachable as soon as it is composed.
            RegisterResource();
        }

        private void RegisterResource()
        {
            var resourceLocation = new ResourceLocation
            {
                Host = "launcher",
                Path = "/actions"
            };

            globalResourceProvider.RegisterResourceRepository(this, resourceLocation);
         
        }

        public override Resource<Actions> Create(Resource<Actions> resource)
        {

            // Matching uses the lower-cased command, so "KeepConnectionOpen" and
            // "keepconnectionopen" select the same case.
            switch (resource.Attributes.Command.ToLower())
            {
                case "keepconnectionopen":

                    keepConnectionOpenHandler.Start();
                    break;

                case "deployspotlight":

                    spotlightRolloutWorkflow.Migrate();

                    break;
                case "updateb2brolloutdate":
                    // The date is written only when no value exists yet, so repeating the command
                    // keeps the first date. It is 30 days after the current UTC time, stored as
                    // the string form of ToUnixTimeStamp.
                    if (string.IsNullOrEmpty(OeSharedSettings.SpotlightAvB2BRolloutDate))
                {
                    OeSharedSettings.SpotlightAvB2BRolloutDate = DateTime.UtcNow.AddDays(30).ToUnixTimeStamp().ToString();
                }

                    break;

                default:

                    // Unrecognised commands are reported as 400 Bad Request, and the error detail
                    // carries the command text.
                    throw new ResourceCreateException(HttpStatusCode.BadRequest, new Error[] { new Error() { Detail = $"Command '{resource.Attributes.Command}' is not allowed", Title = "Command is not allowed" } });
            }

            return resource;
        }
    }
}
