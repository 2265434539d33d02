/*
 * Gives each handler a fresh internal message id and records it with the caller's original id. Add
 * returns the internal id, and GetHandlers and Remove look maps up by it. Every change and read of
 * the list happens under changeListLock.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator {
  [Export(typeof(IResponseMessageHandlerList))]
  public class ResponseMessageHandlerList : IResponseMessageHandlerList {
    private readonly object changeListLock = new object();

    public ResponseMessageHandlerList() {
      MessageHandlers = new List<MessageMap>();
    }

    internal List<MessageMap> MessageHandlers { get; private set; }

    /// <summary>
    /// Adds the specified message handler to the message handler list.
    /// </summary>
    /// <param name="originalMessageId">The original message Id that should
    /// be replaced by our own (unique) message id.</param>
    /// <param name="messageHandler">The message handler.</param>
    /// <returns>An unique messageId</returns>
    public string Add(string originalMessageId,
      IMessageHandler messageHandler) {
      // With a null handler nothing is stored, and the original id comes back unchanged.
      if (messageHandler == null) {
        return originalMessageId;
      }

      string internalMessageId;
      lock (changeListLock) {
        internalMessageId = GetFreeMessageId();
        var messageMap = new MessageMap {
          MessageHandler = messageHandler,
          InternalMessageId = internalMessageId,
          OriginalMessageId = originalMessageId
        };
        MessageHandlers.Add(messageMap);
      }

      return internalMessageId;
    }

    public void Remove(string messageId) {
      lock (changeListLock) {
        // This removes every map that carries the given internal id, and does nothing if none
        // match.
        MessageHandlers.RemoveAll(mh => mh.InternalMessageId == messageId);
      }
    }

    public List<MessageMap> GetHandlers(string messageId) {
      lock (changeListLock) {
        // The result is always a new list. It is empty when no map has the id.
        return MessageHandlers.Any(mh => mh.InternalMessageId == messageId)
          ? MessageHandlers.FindAll(mh => mh.InternalMessageId == messageId)
          : new List<MessageMap>();
      }
    }

    /// <summary>
    /// This is called only from Add, inside changeListLock. It keeps drawing ids until one equals
    /// no stored internal or original id, so a new internal id cannot be mistaken for an original
    /// one.
    /// </summary>
    private string GetFreeMessageId() {
      string newMessageId = UniqueIdProvider.Get();

      while (
        MessageHandlers.Any(
          mh =>
          mh.InternalMessageId == newMessageId ||
          mh.OriginalMessageId == newMessageId)) {
        newMessageId = UniqueIdProvider.Get();
      }

      return newMessageId;
    }
  }
}
