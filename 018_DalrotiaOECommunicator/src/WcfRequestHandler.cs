/*
 * Forwards each message it handles straight to a callback channel. Two handlers count as equal
 * when they have the same type and equal channels.
 */
using System;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator {
  /// <summary>
  /// Simple implementation of IMessageHandler.
  /// </summary>
  public class WcfRequestHandler : IMessageHandler {
    internal WcfRequestHandler(ICommunicatorCallbacks channel,
      string messagePrefix,
      string targetUserSid) {
      if (channel == null) {
        // Rejecting a null channel lets HandleMessage, Equals and GetHashCode use Channel without
        // checking it.
        throw new ArgumentNullException();
      }

      Channel = channel;
      MessagePrefix = messagePrefix;
      TargetUserSid = targetUserSid;
    }

    /// <summary>
    /// This form uses an empty prefix and an empty target user.
    /// </summary>
    internal WcfRequestHandler(ICommunicatorCallbacks channel) :
      this(channel, string.Empty, string.Empty) {
    }

    public string MessagePrefix { get; set; }
    public ICommunicatorCallbacks Channel { get; private set; }
    public string TargetUserSid { get; private set; }

    public void HandleMessage(string command, string message,
      Session session, MessageAcl messageAcl) {
      Channel.MessageReceived(command, message, session, messageAcl);
    }

    public override bool Equals(object obj) {
      // If parameter is null or of another type return false.
      if (obj == null || GetType() != obj.GetType()) {
        return false;
      }

      // MessagePrefix and TargetUserSid are ignored here, so two handlers on the same channel are
      // equal even when their prefixes differ.
      return Channel.Equals((obj as WcfRequestHandler).Channel);
    }

    public override int GetHashCode() {
      // The hash uses only the channel, matching Equals.
      return Channel.GetHashCode();
    }
  }
}
