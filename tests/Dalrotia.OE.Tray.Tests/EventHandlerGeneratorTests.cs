using System;
using Dalrotia.OE.MiniGui.CommandBehavior;
using Xunit;

namespace Dalrotia.OE.Tray.Tests
{
    public class EventHandlerGeneratorTests
    {
        public class Invoker
        {
            public object[] Arguments;

            public object Execute(object[] arguments)
            {
                Arguments = arguments;
                return null;
            }
        }

        // A generated event handler calls the invoker's method with the event's arguments.
        [Fact]
        public void FiredEventCallsTheInvokerWithTheEventArguments()
        {
            var invoker = new Invoker();
            var handler = (EventHandler)EventHandlerGenerator.CreateDelegate(typeof(EventHandler), typeof(Invoker).GetMethod("Execute"), invoker);
            var sender = new object();

            handler(sender, EventArgs.Empty);

            Assert.Equal(new[] { null, sender, EventArgs.Empty }, invoker.Arguments);
        }
    }
}
