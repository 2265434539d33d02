/*
 * Receives in-product messages (IPMs) from the launcher over the message broker and either shows
 * them or deletes them. IPMs arrive two ways: as POST notifications on the launcher's /ipms
 * resource after SubscribeToIpms, and as the reply to the filtered GET that ProcessPendingIpms
 * sends. Both routes stop while the spotlight detector reports active, then pass the IPM's
 * attributes and id to HandleIpm. Expired IPMs are deleted; the others are shown only for the
 * active session user and only if they are HTML, after the presenter's template is resolved
 * asynchronously. The presenter's IpmClosed event deletes an IPM only when the user closed it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Utility;
using Notification = Dalrotia.Acp.Messages.Notification;

namespace Dalrotia.OE.UiCore {
    public class IpmHandler {
        private readonly IHtmlTemplateResolver htmlTemplateResolver;
        private readonly IIpmPresenter ipmPresenter;
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly ISpotlightDetector spotlightDetector;
        /// <summary>
        /// The logger is created on first use, not when the handler is constructed.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>( LoggerFacade.GetCurrentClassLogger );

        public IpmHandler(IHtmlTemplateResolver htmlTemplateResolver, IIpmPresenter ipmPresenter, IAcpMessageBroker acpMessageBroker, ISpotlightDetector spotlightDetector) {
            this.htmlTemplateResolver = htmlTemplateResolver;
            this.ipmPresenter = ipmPresenter;
            this.acpMessageBroker = acpMessageBroker;
            this.spotlightDetector = spotlightDetector;

            // Subscribed in the constructor, so user closes are acted on even before either IPM
            // route is started.
            this.ipmPresenter.IpmClosed += this.OnIpmClosed;
        }

        public void SubscribeToIpms() {
            // Every notification on this resource reaches NotificationHandler; filtering by verb
            // happens there.
            acpMessageBroker.CreateSubscription(new ResourceLocation { Host = "launcher", Path = "/ipms" }, this.NotificationHandler);
        }

        public void ProcessPendingIpms() {
            // Only IPMs in the ame_message category are requested; the reply goes to
            // ResponseHandler.
            acpMessageBroker.DispatchRequest< Ipm >( Request.Create( "GET", "launcher", "/ipms?filter[category]=ame_message" ), this.ResponseHandler );
        }

        private void ResponseHandler(CollectionResponse< Ipm > response) {
            if ( this.spotlightDetector.IsActive() || !response.StatusCode.IsSuccess() ) {
                this.logger.Value.Debug( "Not possible to handle ipm response because Spotlight is active. Or ipm response is error." );
                return;
            }

            // Only the first IPM in the collection is handled, and the rest are neither shown nor
            // deleted by this call. An empty collection ends here.
            var ipmResource = response.Payload.Data.FirstOrDefault();
            if ( ipmResource == null ) {
                return;
            }

            this.HandleIpm( ipmResource.Attributes, ipmResource.Id );
        }

        private void NotificationHandler(Notification notification) {
            // Only POST notifications are shown; other verbs, such as DELETE, are ignored.
            if ( this.spotlightDetector.IsActive() || notification.Verb != "POST" ) {
                this.logger.Value.Debug( "Not possible to handle ipm notification because Spotlight is active or ipm notification is not a post." );
                return;
            }

            var ipmNotification = Dalrotia.Acp.Messages.JsonApi.Notification<Ipm>.ConvertFrom( notification );
            this.HandleIpm( ipmNotification.Payload.Data.Attributes, ipmNotification.Payload.Data.Id );
        }

        private void HandleIpm(Ipm ipm, string id) {

            // An expired IPM is also deleted, so later pending-IPM requests no longer return it.
            if ( ipm.IsExpired() ) {
                this.logger.Value.Debug( "IPM (id: " + id + ") expired, will not show it." );
                this.RemoveIpmFromRepository( id );
            } else {
                this.ShowIpm( ipm, id );
            }
        }

        private void ShowIpm(Ipm ipm, string id) {

            // Returns without deleting, so an IPM skipped for an inactive session stays stored.
            if ( !SessionUtils.IsProcessUserCurrentActiveUser() ) {
                return;
            }

            // Non-HTML IPMs are also left stored rather than deleted.
            if ( ipm.Type != Ipm.DisplayType.Html ) {
                return;
            }

            // For this campaign id, the rollout action is posted before the IPM is shown, without
            // waiting for its reply.
            if ( ipm.CampaignId == "AvB2BMigration" ) {
                this.UpdateB2BRolloutDate();
            }

            // The presenter is called only when the template callback supplies the resolved HTML.
            this.htmlTemplateResolver.CreateHtmlContentFromTemplateAsync( ipm.TemplateUri, ipm.TemplateParameters, html => {
                   this.ipmPresenter.Show( ipm, html, id );
               } );
        }

        private void UpdateB2BRolloutDate() {
            Request<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.Actions> request = Request.Create("POST", "launcher", "/actions",
                                                                                                    new Resource<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.Actions> {
                                                                                                        Id = "updateb2brolloutdate",
                                                                                                        Type = "actions",
                                                                                                        Attributes = new Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.Actions { Command = "updateb2brolloutdate" }
                                                                                                    });
            // The reply is ignored, so a failed action is not reported.
            acpMessageBroker.DispatchRequest(request, response => { });
        }
        
        private void OnIpmClosed(object sender, IpmClosedEventArgs ipmClosedEventArgs) {
            // Other close reasons leave the IPM stored, so a later ProcessPendingIpms call can
            // return it again.
            if ( ipmClosedEventArgs.CloseReson == CloseReason.UserClosing ) {
                this.RemoveIpmFromRepository( ipmClosedEventArgs.IpmId );
            }
        }

        private void RemoveIpmFromRepository(string ipmId) {
            // The id is appended directly to the resource path, so an id of "42" targets /ipms/42.
            var request = Request.Create( "DELETE", "launcher", "/ipms/" + ipmId );
            this.acpMessageBroker.DispatchRequest( request, response => { } );
        }

    }
}
