using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Utility;
using Xunit;

namespace Dalrotia.OE.Tests
{
    public class UserInfoTests
    {
        // The signed-in user (the backend's /v2/me, as the host reads it) whose social network id is past 32 bits.
        [Fact]
        public void MeWithALargeSocialNetworkIdIsRead()
        {
            var broker = new AcpMessageBroker("launcher");
            object me = "{\"data\":{\"id\":\"7\",\"type\":\"users\",\"attributes\":{\"first_name\":\"Ann\",\"fb_id\":100001234567890}}}";
            broker.RegisterResource(new ResourceLocation("backend", "/v2/me"), r => broker.HandleResponse(Response.Create(r.Id, HttpStatusCode.OK, me)));

            var user = new SynchronizedAcpRequester(broker).Request<UserInfo>(Request.Create("GET", "backend", "/v2/me")).Attributes;

            Assert.Equal("Ann", user.FirstName);
            Assert.Equal(100001234567890, user.FbId);
        }
    }
}
