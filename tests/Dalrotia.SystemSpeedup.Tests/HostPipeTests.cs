using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Xunit;

namespace Dalrotia.SystemSpeedup.Tests
{
    public class HostPipeTests
    {
        public class GenericService
        {
            public readonly List<Type> Calls = new List<Type>();
            public DefaultResponse Get<T>(DefaultArgs args) { Calls.Add(typeof(T)); return new DefaultResponse { Response = EResponse.Success }; }
        }

        private class Pipe : HostPipeServiceBase
        {
            public Pipe() { m_cancellationToken = new CancellationTokenSource(); AccessToken = "secret"; }
            protected override bool ClientIsAllowedToConnect(NamedPipeServerStream serverStream) => true;
            public bool Receive(DefaultArgs request, NamedPipeServerStream stream) =>
                MessageReceived("1", MessageCoordinator.ParseMessage(MessageCoordinator.AssembleNewMessage(request.CreateXml(), out _).TrimEnd(), out _), stream);
        }

        public interface IContract { DefaultResponse Scan(DefaultArgs args); }

        private class ContractPipe : HostPipeService, IContract
        {
            public readonly List<string> Calls = new List<string>();
            public ContractPipe() { m_cancellationToken = new CancellationTokenSource(); }
            public DefaultResponse Scan(DefaultArgs args) { Calls.Add("Scan"); return new DefaultResponse(); }
            public DefaultResponse Clear(DefaultArgs args) { Calls.Add("Clear"); return new DefaultResponse(); }
            public bool Receive(DefaultArgs request, NamedPipeServerStream stream) =>
                MessageReceived("1", MessageCoordinator.ParseMessage(MessageCoordinator.AssembleNewMessage(request.CreateXml(), out _).TrimEnd(), out _), stream);
        }

        [Fact] // host pipe service: a client runs the methods of the service's contract, and no other public method of the service
        public void Host_pipe_service_runs_only_the_methods_of_its_contract()
        {
            using (var server = new NamedPipeServerStream("ssc-" + Guid.NewGuid().ToString("N"), PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                var host = new ContractPipe();
                typeof(DefaultResponse).Assembly.RegisterAdditionalTypes();

                host.Receive(new DefaultArgs { Method = "Clear" }, server);
                host.Receive(new DefaultArgs { Method = "Scan" }, server);

                Assert.Equal(new List<string> { "Scan" }, host.Calls);
            }
        }

        [Fact] // host pipe: a generic call naming a type the host has not loaded gets a failure answer and the pipe serves the next request
        public void Host_pipe_answers_a_generic_call_of_an_unknown_type_and_keeps_serving()
        {
            using (var server = new NamedPipeServerStream("ssc-" + Guid.NewGuid().ToString("N"), PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                var service = new GenericService();
                var host = new Pipe { ParentType = typeof(GenericService), ParentObject = service };
                typeof(DefaultResponse).Assembly.RegisterAdditionalTypes();

                host.Receive(new DefaultArgs { Method = "Get", Token = "secret", GenericType = "Dalrotia.NoSuchType" }, server);
                host.Receive(new DefaultArgs { Method = "Get", Token = "secret", GenericType = typeof(string).FullName }, server);

                Assert.Equal(new List<Type> { typeof(string) }, service.Calls);
            }
        }
    }
}
