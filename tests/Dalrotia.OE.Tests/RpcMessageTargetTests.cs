using System;
using System.IO;
using System.Threading;
using Dalrotia.OE.Communicator;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Xunit;

namespace Dalrotia.OE.Tests
{
    public class RpcMessageTargetTests
    {
        // Requests sent from several threads at once each get the reply to their own request.
        [Fact]
        public void ConcurrentRequestsEachGetTheirOwnReply()
        {
            var file = Path.Combine(Path.GetTempPath(), "oe-rpc-" + Guid.NewGuid().ToString("N") + ".xml");
            var target = new RpcMessageTarget(new SecureConnection(new EchoSocket(), new System.Lazy<IRpcMessageTarget>(() => null)),
                new TokenProvider(new DataStorage(file)));
            var mismatches = 0;
            var threads = new Thread[8];
            for (var t = 0; t < threads.Length; t++)
            {
                threads[t] = new Thread(() =>
                {
                    for (var i = 0; i < 300; i++)
                    {
                        var request = Message.CreateRequest("TEST.PING");
                        if (target.ExecuteRequest(request).Id != request.Id)
                            Interlocked.Increment(ref mismatches);
                    }
                });
                threads[t].Start();
            }

            foreach (var thread in threads)
                thread.Join();
            File.Delete(file);
            Assert.Equal(0, mismatches);
        }

        /// <summary>Answers every message it is sent with a response carrying the message's id.</summary>
        private sealed class EchoSocket : ISocketProvider, ISocketChannel
        {
            public event EventHandler<WebSocket4Net.MessageReceivedEventArgs> MessageReceived;
            public event EventHandler Closed { add { } remove { } }
            public Uri Uri => new Uri("wss://127.0.0.1/");
            public ISocketChannel GetSocket() => this;
            public bool IsOpen() => true;
            public bool Open(int timeoutMilliseconds) => true;
            public void Close() { }

            public void Send(string message)
            {
                var reply = MessageSerializer.SerializeMessage(Message.CreateResponse(MessageSerializer.DeSerializeMessage(message).Id, "TEST.PONG"));
                MessageReceived?.Invoke(this, new WebSocket4Net.MessageReceivedEventArgs(reply));
            }
        }
    }
}
