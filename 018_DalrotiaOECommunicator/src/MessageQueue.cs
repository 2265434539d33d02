/*
 * Keeps messages that had no handler, up to maxCapacity of them, and hands back the ones that
 * match a command prefix and a user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.Communicator {
  [Export(typeof(IMessageQueue))]
  public class MessageQueue : IMessageQueue {
    private List<SerializedMessage> messages;

    private int maxCapacity;

    [ImportingConstructor]
    public MessageQueue([Import("MessageQueueMaxCapacity")] int maxCapacity) {
      this.maxCapacity = maxCapacity;
      messages = new List<SerializedMessage>(maxCapacity);
    }

    public void QueueMessage(SerializedMessage serializedMessage) {
      messages.Add(serializedMessage);

      // When the queue is full, the oldest message is dropped. For example, with a capacity of 2,
      // adding a third message removes the first one.
      if (messages.Count > maxCapacity) {
        messages.RemoveAt(0);
      }
    }

    public List<SerializedMessage> DequeueMessages(string messagePrefix, string userSid) {
      // A null user SID on either side matches any user.
      List<SerializedMessage> messagesToDequeue = messages.FindAll(message => message.Command.StartsWith(messagePrefix) && (message.UserSid == null ||  userSid == null || userSid == message.UserSid));
      messagesToDequeue.ForEach(message => messages.Remove(message));

      return messagesToDequeue;
    }
  }
}
