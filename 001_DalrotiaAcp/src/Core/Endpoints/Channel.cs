using Dalrotia.Acp.Messages;

namespace Dalrotia.Acp.Endpoints
{
    /// <summary>A link that carries ACP messages to another host (e.g. the backend's websocket).</summary>
    public interface IChannel
    {
        void Send(Request request);

        void Send(Response response);

        void Send(Notification notification);
    }

    /// <summary>
    /// Joins a channel to the local broker: what this side sends goes out on the channel; what comes in is
    /// handed by the derived adapter to the remote message processor, which answers requests back through Send.
    /// </summary>
    public abstract class AdapterBase : IMessageSender
    {
        private readonly IChannel channel;

        protected AdapterBase(IChannel channel, IRemoteMessageProcessor remoteMessageProcessor, string localHost)
        {
            this.channel = channel;
            RemoteMessageProcessor = remoteMessageProcessor;
            LocalHost = localHost;
        }

        protected IRemoteMessageProcessor RemoteMessageProcessor { get; private set; }

        protected string LocalHost { get; private set; }

        public virtual void Send(Request request)
        {
            channel.Send(request);
        }

        public virtual void Send(Response response)
        {
            channel.Send(response);
        }

        public virtual void Send(Notification notification)
        {
            channel.Send(notification);
        }
    }
}
