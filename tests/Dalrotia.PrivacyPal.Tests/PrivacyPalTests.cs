/*
 * Tests the privacy tool's pipe handling and its shredder. Messages are written as a type name, a
 * colon and JSON, and they are read back only for types registered from the contracts assembly, so
 * each envelope test registers those first. A subclass of the host pipe base passes a request
 * straight to MessageReceived with no client connected. This shows that a throwing service method
 * does not escape the handler. A client facing a server that never answers must give up and drop
 * its stream. The shredder test counts finished passes through the Progress event and checks that
 * the bytes changed before the file is removed.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Service.FileShredder;
using Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes;
using Xunit;

namespace Dalrotia.PrivacyPal.Tests
{
    public class PrivacyPalTests
    {
        // Pipe messages travel as "Type:json"; the receiver finds the type among the registered contracts.
        [Fact]
        public void MessageEnvelopeRoundTripsARequest()
        {
            typeof(DefaultResponse).Assembly.RegisterAdditionalTypes();
            var args = new FileShredderArgs { Method = "Shred", Interface = "IFileShredderServiceHost", Token = "t" };

            var text = args.CreateXml();
            var back = MessageEnvelope.Deserialize(text).Message;

            Assert.StartsWith("FileShredderArgs:", text);
            Assert.IsType<FileShredderArgs>(back);
            Assert.Equal("Shred", back.Method);
            Assert.Equal("IFileShredderServiceHost", back.Interface);
        }

        [Fact]
        public void UnknownTypeInEnvelopeGivesNoMessage()
        {
            typeof(DefaultResponse).Assembly.RegisterAdditionalTypes();
            // An unregistered type name gives a null message rather than an exception.
            Assert.Null(MessageEnvelope.Deserialize("NoSuchType:{}").Message);
        }

        private sealed class FailingService
        {
            /// <summary>
            /// Always throws, so the host's dispatch of Scan hits an exception.
            /// </summary>
            public DefaultResponse Scan(DefaultArgs args) => throw new InvalidOperationException("scan failed");
        }

        private sealed class TestHostPipe : HostPipeServiceBase
        {
            /// <summary>
            /// Gives the base its cancellation source and the access token t, which the test
            /// request also carries as its Token.
            /// </summary>
            public TestHostPipe() { m_cancellationToken = new CancellationTokenSource(); AccessToken = "t"; }
            protected override bool ClientIsAllowedToConnect(NamedPipeServerStream serverStream) => true;
            /// <summary>
            /// Calls the protected MessageReceived with the fixed id 1 and the args serialized the
            /// way a client would send them.
            /// </summary>
            public bool Receive(DefaultArgs args, NamedPipeServerStream stream) => MessageReceived("1", args.CreateXml(), stream);
        }

        // A host service that throws on a request stays inside the request's handling, so the host's read loop
        // goes on serving its clients (the answer itself is not sent here: the stream has no client).
        [Fact]
        public void HostPipeKeepsServingWhenARequestThrows()
        {
            typeof(DefaultResponse).Assembly.RegisterAdditionalTypes();
            using (var server = new NamedPipeServerStream("pp-" + Guid.NewGuid().ToString("N"), PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                var host = new TestHostPipe { ParentType = typeof(FailingService), ParentObject = new FailingService() };

                // Record.Exception returns null only when Receive finishes without throwing.
                Assert.Null(Record.Exception(() => host.Receive(new DefaultArgs { Method = "Scan", Token = "t" }, server)));
            }
        }

        // A host that never greets leaves the client with no pipe, so its next Connect makes a new one.
        [Fact]
        public void ConnectWithoutGreetingDropsThePipe()
        {
            var name = "pp-" + Guid.NewGuid().ToString("N");
            using (var server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                // The server accepts but never writes, so the client's wait for a greeting must
                // time out.
                var accepted = server.WaitForConnectionAsync();
                var client = new MessageCoordinator(() => "");

                // With a 1000 ms timeout, Connect must return an empty string and keep no stream.
                Assert.Equal(string.Empty, client.Connect(name, 1000));
                Assert.False(client.HasStream());
                // Waits for the accept task so that it finishes before the pipe is disposed.
                accepted.Wait(1000);
            }
        }

        // Shredding: every pass of the method overwrites the file's bytes, then the file is removed.
        [Theory]
        [InlineData(typeof(DoDMethod3P))]
        [InlineData(typeof(Gutmann))]
        public void ShredderOverwritesAndDeletesATempFile(Type methodType)
        {
            var file = Path.Combine(Path.GetTempPath(), "pp-shred-" + Guid.NewGuid() + ".txt");
            var original = Enumerable.Repeat((byte)'A', 10000).ToArray();
            File.WriteAllBytes(file, original);
            var method = (DeletionMethod)Activator.CreateInstance(methodType);
            var passes = 0;
            // Progress reports the bytes remaining; each time that reaches 0 one pass is counted,
            // so the total must equal MethodPasses.
            method.Progress += (size, pass, remaining) => { if (remaining == 0) passes++; };

            PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(new RNGCryptoNumberGen(), true);
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite))
                method.OverwriteWithPasses(stream, stream.Length, PseudoRNDMGenManager.Instance.GetSelectedRNDMGen());
            var after = File.ReadAllBytes(file);
            // The file is deleted only after its overwritten bytes have been read back for the
            // comparison.
            OwnFileSystem.DeleteFile(new FileInfo(file));

            Assert.Equal(method.MethodPasses, passes);
            Assert.Equal(original.Length, after.Length);
            Assert.NotEqual(original, after);
            Assert.False(File.Exists(file));
        }
    }
}
