/*
 * Drives the MiniGui view model host against a fake broker, and checks the path data of the shape
 * calculator. The first test follows one round trip. The host sends its service-list request
 * through the broker, and the fake keeps the request and the reply handler. The test then answers
 * through that handler with a serialized success message carrying two services. A later reboot
 * status flows from the service list to the status-changed event and then to the profile's
 * notification state. The second test checks where the arrow point sits in the border path, and
 * that it goes away when hidden.
 */
using System;
using System.Linq;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.MiniGui;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Xunit;
using IMessageHandler = Dalrotia.OE.WinCore.Interface.IMessageHandler;

namespace Dalrotia.OE.Tray.Tests
{
    public class MiniGuiTests
    {
        // The tray's broker as the MiniGui window sees it: it keeps the request and the handler the answer goes to.
        private class Broker : IMessageBroker
        {
            public Message Request;
            public IMessageHandler Handler;
            /// <summary>
            /// Only this three-argument overload records anything; every other member does nothing.
            /// If the host sends its request through another overload, Request and Handler stay
            /// null and the test fails on a null reference.
            /// </summary>
            public void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler) { Request = message; Handler = messageHandler; }
            public void RegisterMessageHandler(IMessageHandler messageHandler, string messagePrefix, string targetUserSid = null) { }
            public void RegisterMessageHandler(Action<Message, Session, MessageAcl> handler, string messagePrefix, string targetUserSid = null) { }
            public void UnregisterMessageHandler(IMessageHandler messageHandler, string messagePrefix) { }
            public void DispatchResponseAsync(Message message, Session session) { }
            public void DispatchResponseAsync(Message message, Session session, string targetUserSid) { }
            public void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler, string targetUserSid) { }
            public void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler, string targetUserSid, MessageAcl messageAcl) { }
            public void DispatchNotificationAsync(Message message, Session session) { }
            public void DispatchNotificationAsync(Message message, Session session, string targetUserSid) { }
            public void DispatchMessage(string messageId, IMessageHandler messageHandler, string command, string jsonMessage, Session session, string targetUserSid, MessageAcl messageAcl = MessageAcl.User) { }
            public void DispatchMessageAsync(string messageId, IMessageHandler messageHandler, string command, string jsonMessage, Session session, string targetUserSid, MessageAcl messageAcl = MessageAcl.User) { }
        }

        [Fact]
        public void ServiceListFromTheServiceHostFillsTheTilesAndRaisesTheRebootNotice()
        {
            var broker = new Broker();
            // Only the broker is given; the other three dependencies are null, and this test's
            // path never reaches them.
            var host = new ViewModelHost(broker, null, null, null);
            string raised = null;
            host.ServicesStatus.ServiceStatusChangedExtended += (s, e) => raised = e.ServiceIdentifier;

            host.RequestServiceList();
            // RequestServiceList has already dispatched by the time it returns, because the
            // command id is read straight from the captured request.
            Assert.Equal("SVC.GET_SERVICEMODEL_LIST", broker.Request.CommandId.ToString());

            var models = new ServiceModelDictionary();
            foreach (var id in new[] { "antivirus", "speedup" })
            {
                models[id] = new ServiceModel { ServiceIdentifier = id, ServiceName = id };
            }

            // The response reuses the captured request's Id, so the host can match this answer to
            // the request it sent.
            var answer = Message<ServiceModelDictionary>.CreateResponseWithPayload(broker.Request.Id, "SVC.GET_SERVICEMODEL_LIST.SUCCESS", models);
            // The answer is serialized before it reaches the handler, so the host has to
            // deserialize the payload as it would from the wire.
            broker.Handler.HandleMessage("SVC.GET_SERVICEMODEL_LIST.SUCCESS", MessageSerializer.SerializeMessage(answer), null, MessageAcl.User);
            Assert.Equal(new[] { "antivirus", "speedup" }, host.ServiceList.ServiceViewModels.Select(t => t.ServiceIdentifier));
            // Loading a list that holds no special status raises no status-changed event.
            Assert.Null(raised);

            // A service that needs a reboot is raised for the notification area.
            var speedup = new ServiceModel { ServiceIdentifier = "speedup", ServiceName = "speedup" };
            speedup.UpdateCurrentStatus(ServiceModel.Status.NeedReboot);
            // Updating one model with NeedReboot is enough to raise the extended event with that
            // service's identifier.
            host.ServiceList.UpdateServiceModel(speedup);
            Assert.Equal("speedup", raised);
            Assert.Equal("ShowNotification", host.ProfileViewModel.ServicesStatus.Notification.Status);
            // Closing the notification area switches the shared notification status from
            // ShowNotification to HideNotification.
            host.ProfileViewModel.OnCloseNotificationArea();
            Assert.Equal("HideNotification", host.ProfileViewModel.ServicesStatus.Notification.Status);
            host.Dispose();
        }

        [Fact]
        public void BorderShapeDrawsTheArrowAtTheBottomCentreUnlessItIsHidden()
        {
            var shape = new ShapeCalculator { Width = 100, Height = 50, CornerRadius = 10, Arrow = ShapeCalculator.ArrowPosition.Bottom };
            // With a width of 100, the x value 50 is the horizontal centre. Only this substring is
            // checked, not the whole path.
            Assert.Contains("L50,60", shape.CalculatePathData());

            shape.ArrowPositionX = ShapeCalculator.HideArrow;
            // The check passes only if no "60" appears anywhere in the path, so any other
            // coordinate containing those digits would also fail it.
            Assert.DoesNotContain("60", shape.CalculatePathData());
        }
    }
}
