/*
 * Checks client-side behaviour of the SystemSpeedup programs. The first test plays the host on a
 * new named pipe inside a background task: it sends the connect answer, reads one request line and
 * replies with the same message id. The client's connect, request and disconnect all run on the
 * test thread, and the captured request is parsed afterwards. The second test checks that the
 * updater helper reports failure with an error text.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Common.Updater;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Xunit;

public class ProgramsTests
{
    // 127: a proxy request goes out as one "id#<message>" line with the method name and the host's token,
    // and the answer with the same id comes back as the response.
    [Fact]
    public void ClientProxyFramesRequestOverHostPipe()
    {
        // The contract types of the DefaultResponse assembly are registered before any message is
        // built or parsed below.
        ContractExtensions.RegisterAdditionalTypes(typeof(DefaultResponse).Assembly); // as the client Module does
        // A Guid makes the pipe name unique, so runs never connect to each other's server.
        var pipe = "ssp-" + Guid.NewGuid().ToString("N");
        string request = null;
        using (var server = new NamedPipeServerStream(pipe, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
        {
            // The host sends the connect answer under id "0" first, because Connect waits for it
            // before SendRequest can go out.
            var host = Task.Run(() =>
            {
                server.WaitForConnection();
                var reader = new StreamReader(server, new UTF8Encoding(false));
                void Send(string line) { var b = Encoding.UTF8.GetBytes(line); server.Write(b, 0, b.Length); server.Flush(); }
                // The token "tok" in this answer is the one that the later request has to carry
                // (see the Token assertion).
                Send(MessageCoordinator.AssembleResponse(new DefaultResponse { Token = "tok", Response = EResponse.Success }.CreateXml(), "0"));
                request = reader.ReadLine();
                var body = MessageCoordinator.ParseMessage(request, out var id);
                // The reply reuses the id parsed from the request, so the client can match the
                // answer to what it sent.
                Send(MessageCoordinator.AssembleResponse(new DefaultResponse { Response = EResponse.Ok }.CreateXml(), id));
            });

            var client = new ClientCommunicationService();
            Assert.Equal(EResponse.Success, client.Connect(pipe).Response);
            // MethodBase.GetCurrentMethod passes this test method as the method being called,
            // which is why the request's Method is expected to be this test's name.
            var answer = client.SendRequest<DefaultResponse>(typeof(IStatisticsServiceHost), "", MethodBase.GetCurrentMethod(), new DefaultArgs());
            // The wait is capped at 5 seconds, and request is read only after it.
            host.Wait(5000);
            client.Disconnect();

            Assert.Equal(EResponse.Ok, answer.Response);
            var message = MessageCoordinator.ParseMessage(request, out var requestId);
            Assert.False(string.IsNullOrEmpty(requestId));
            var sent = message.Wrap().Message;
            Assert.Equal(nameof(ClientProxyFramesRequestOverHostPipe), sent.Method);
            Assert.Equal("tok", sent.Token);
        }
    }

    // 065 /check: an ERROR from the product updater is reported as "no update" with its text.
    [Fact]
    public void UpdaterCheckReportsUpdaterError()
    {
        string error = "";
        // IsAvailable returns false and fills the text passed by ref, which must not be left
        // empty.
        Assert.False(UpdaterHelper.IsAvailable(ref error));
        Assert.False(string.IsNullOrEmpty(error));
        // With no update found, DownloadAndInstall(true) returns NoDownloadUrl.
        Assert.Equal(UpdateHelperInstallResult.NoDownloadUrl, UpdaterHelper.DownloadAndInstall(true));
    }
}
