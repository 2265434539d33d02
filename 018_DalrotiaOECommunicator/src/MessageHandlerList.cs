using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.Communicator {
  /// <summary>
  /// Routes commands to handlers by prefix and user, and hands commands with no recipient to the
  /// message queue until a matching handler registers.
  /// </summary>
  [Export(typeof(IMessageHandlerList))]
  public class MessageHandlerList : IMessageHandlerList {
    private IMessageQueue
      messageQueue;

    private readonly
      Dalrotia.OE.WinCore.Lazy<Dalrotia.OE.WinCore.Interface.ILogger>
      logger =
        new Dalrotia.OE.WinCore.Lazy<Dalrotia.OE.WinCore.Interface.ILogger>(
          Dalrotia.OE.WinCore.LoggerFacade.GetCurrentClassLogger);

    private
      List<Dalrotia.OE.Communicator.Interface.MessageMap>
      handlers =
        new
          List<Dalrotia.OE.Communicator.Interface.MessageMap>();

    [ImportingConstructor]
    public MessageHandlerList(IMessageQueue messageQueue) {
      this.messageQueue = messageQueue;
    }

    public int Count {
      get { return handlers.Count; }
    }

    /// <summary>
    /// Adds the handler to the list of known message handlers
    /// </summary>
    /// <param name="handler">message handler</param>
    /// <param name="messagePrefix">command prefix</param>
    /// <param name="userSid">user for which the message handler is responsible of</param>
    public void Add(IMessageHandler handler, string messagePrefix,
      string userSid) {
      // A handler already registered for the same prefix is ignored, whatever the user, so its
      // queued messages are not dispatched twice.
      lock (this) {
        if (HasEntry(handler, messagePrefix)) {
          return;
        }

        handlers.Add(
          new Dalrotia.OE.Communicator.Interface.MessageMap() {
            MessageHandler = handler,
            MessagePrefix = messagePrefix,
            UserSid = userSid
          });

        // Runs inside the lock, so queued messages are taken out before another Handle call can
        // queue more for this prefix.
        HandleUnhandledMessages(handler, messagePrefix, userSid);
      }
    }

    /// <summary>
    /// Handles those messages that have been send in the past but didn't have a recipient.
    /// </summary>
    private void HandleUnhandledMessages(Dalrotia.OE.WinCore.Interface.IMessageHandler handler, string messagePrefix, string userSid) {
      List<SerializedMessage> queuedMessages
          = messageQueue.DequeueMessages(messagePrefix,
          userSid);
      foreach (SerializedMessage queuedMessage
          in queuedMessages) {
        // Queued messages are always delivered asynchronously, whatever option the original sender
        // chose.
        HandleAsync(handler, messagePrefix,
            queuedMessage.Command,
            queuedMessage.Message,
            queuedMessage.UserSid,
            queuedMessage.Session,
            queuedMessage.MessageAcl);
      }
    }

    /// <summary>
    /// Determines whether the handler for this message prefix already exists.
    /// </summary>
    /// <returns>true if the handler for this message prefix is already registered</returns>
    private bool HasEntry(Dalrotia.OE.WinCore.Interface.IMessageHandler
                              handler,
      string messagePrefix) {
      lock (this) {
        return (Find(handler, messagePrefix) != null);
      }
    }

    /// <summary>
    /// Determines whether the handler for this message prefix already exists.
    /// </summary>
    /// <returns>true if the handler for this message prefix is already registered</returns>
    private bool HasEntry(string messagePrefix) {
      lock (this) {
        return
          handlers.Any(h => h.MessagePrefix.Equals(messagePrefix));
      }
    }

    /// <summary>
    /// Finds a message handler for the given message prefix.
    /// </summary>
    private Dalrotia.OE.Communicator.Interface.MessageMap Find(
      Dalrotia.OE.WinCore.Interface.IMessageHandler handler,
      string messagePrefix) {
      lock (this) {
        foreach (Dalrotia.OE.Communicator.Interface.MessageMap h in handlers
        ) {
          // Handler equality comes from the handler's own Equals; for WcfRequestHandler two
          // handlers on the same channel count as the same.
          if (h.MessageHandler.Equals(handler) &&
              h.MessagePrefix.Equals(messagePrefix)) {
            return h;
          }
        }

        return null;
      }
    }

    /// <summary>
    /// Removes a message handler from the list of known message handlers
    /// </summary>
    public void Remove(IMessageHandler handler, string messagePrefix) {
      lock (this) {
        Dalrotia.OE.Communicator.Interface.MessageMap h = Find(handler,
          messagePrefix);
        if (h != null) {
          handlers.Remove(h);
        }
      }
    }

    /// <summary>
    /// Handles a given command and message asynchronously.
    /// </summary>
    /// <param name="command">List of metadata fields defined by the 3rd party applications</param>
    /// <param name="message">User data to be send, encapsulated inside the command</param>
    /// <param name="session">The Session object containing identification data</param>
    /// <param name="userSid">The message recipient</param>
    /// <param name="messageAcl">Message level acl. This acl grants
    /// the possibility to set acl information on each single message.</param>
    /// <param name="handleMessageOption">Defines to handle the message
    /// synchronously or asynchronously</param>
    public void
      Handle(string command, string message,
        Dalrotia.OE.WinCore.Interface.Session session,
        string userSid,
        Dalrotia.OE.WinCore.Interface.MessageAcl messageAcl,
      Dalrotia.OE.Communicator.Interface.HandleMessageOption
        handleMessageOption) {
      List<Dalrotia.OE.Communicator.Interface.MessageMap>
      messageHandlers;
      lock (this) {
        messageHandlers =
          GetMessageHandlerMaps(command, userSid);

        // With no matching handler the message is queued instead, except for commands that must not
        // be queued.
        if (!messageHandlers.Any()) {
          QueueMessage(command, message, session, userSid, messageAcl);
          return;
        }
      }

      HandleMessage(command, message, session, userSid, messageAcl, handleMessageOption, messageHandlers);
    }

    private void
    QueueMessage(string command, string message, Session session,
      string userSid,
      MessageAcl messageAcl) {
      if (CommandShouldBeQueued(command)) {
        messageQueue.QueueMessage(
          new SerializedMessage(command, message,
            userSid,
            session,
            messageAcl));
      }
    }

    private void HandleMessage(string command, string message,
      Session session,
      string userSid,
      MessageAcl messageAcl,
      Dalrotia.OE.Communicator.Interface.HandleMessageOption
        handleMessageOption,
      List<Dalrotia.OE.Communicator.Interface.MessageMap>
      messageHandlers) {
      messageHandlers.ForEach(
        delegate(Dalrotia.OE.Communicator.Interface.MessageMap messageMap) {
          if (handleMessageOption ==
              Dalrotia.OE.Communicator.Interface.HandleMessageOption.
                Asynchronous) {
            HandleAsync(messageMap.MessageHandler,
              messageMap.MessagePrefix,
              command, message, userSid,
              session, messageAcl);
          }
          else {
            Handle(messageMap.MessageHandler,
              messageMap.MessagePrefix, command,
              message, userSid, session, messageAcl);
          }
        });
    }

    /// <summary>
    /// Finds every IMessageHandler that is matching the given parameters.
    /// </summary>
    /// <returns>list of message handlers</returns>
    internal List<Dalrotia.OE.Communicator.Interface.MessageMap>
      GetMessageHandlerMaps(string command, string userSid) {
      // The matches are copied under the lock so handlers run outside it and may add or remove
      // entries while running.
      var messageHandlers = new
        List<Dalrotia.OE.Communicator.Interface.MessageMap>();
      lock (this) {
        foreach (Dalrotia.OE.Communicator.Interface.MessageMap h
            in handlers)
        {
          // Prefix match is ordinal-free StartsWith, so "A" also matches "AB.X". A null user on
          // either side matches any user.
          if (command.StartsWith(h.MessagePrefix))
          {
            if ((h.UserSid == null) ||
              (userSid == null) ||
              (userSid == h.UserSid))
            {
              messageHandlers.Add(h);
            }
          }
        }
      }

      return messageHandlers;
    }

    /// <summary>
    /// Calls IMessageHandler.HandleMessage asynchronous.
    /// </summary>
    /// <param name="session">The Session object containing identification data</param>
    protected void HandleAsync(IMessageHandler messageHandler,
      string messagePrefix, string command, string message,
      string userSid, Session session, MessageAcl messageAcl) {
      System.Threading.ThreadPool.QueueUserWorkItem(
        delegate {
          HandleMessage(
            new HandleMessageContext(messageHandler, messagePrefix,
              command,
              message, userSid, session, messageAcl)
          );
        }
      );
    }

    /// <summary>
    /// Calls IMessageHandler.HandleMessage synchronous.
    /// </summary>
    /// <param name="session">The Session object containing identification data</param>
    protected void Handle(IMessageHandler messageHandler,
      string messagePrefix, string command, string message,
      string userSid, Session session, MessageAcl messageAcl) {
      HandleMessage(new HandleMessageContext(messageHandler,
        messagePrefix, command,
        message, userSid, session, messageAcl));
    }

    /// <summary>
    /// Calls IMessageHandler.HandleMessage.
    /// </summary>
    protected void HandleMessage(object context) {
      // Context carries the message's user, so a message queued again after a failure keeps its
      // recipient.
      var depiMessage = context as HandleMessageContext;
      bool removeHandler = false;
      try {
        depiMessage.MessageHandler.HandleMessage(depiMessage.Command,
          depiMessage.Message,
          depiMessage.Session, depiMessage.MessageAcl);
      }
      catch (System.ObjectDisposedException e) {
        logger.Value.Debug("HandleMessage failed. Message handler was already disposed. Removing the message handler. Command: {0}, Message: {1}, Error: {2}", 
          depiMessage.Command ?? "<null>", 
          depiMessage.Message ?? "<null>",
          e);

        removeHandler = true;
      }
      catch (System.ServiceModel.CommunicationException e) {
        logger.Value.Debug("HandleMessage failed. A communication error occured. Removing the message handler. Command: {0}, Message: {1}, Error: {2}", 
          depiMessage.Command ?? "<null>",
          depiMessage.Message ?? "<null>",
          e);

        removeHandler = true;
      }
      catch (System.Security.Authentication.AuthenticationException e) {
        logger.Value.Debug("HandleMessage failed. An authentication error occured. Command: {0}, Message: {1}, Error {2}", 
          depiMessage.Command ?? "<null>", 
          depiMessage.Message ?? "<null>", 
          e);
      }
      catch (System.Exception e) {
        logger.Value.Error(e, "HandleMessage failed. Command: {0}, Message: {1}", 
          depiMessage == null ? "<null>" : depiMessage.Command ?? "<null>", 
          depiMessage == null ? "<null>" : depiMessage.Message ?? "<null>");
      }
      finally {
        if (removeHandler) {
          logger.Value.Debug("Message handler is disposed or disconnected.");
          Remove(depiMessage.MessageHandler,
            depiMessage.MessagePrefix);

          // The failed message is put back in the queue only when no other handler still serves
          // the prefix, so it reaches the next one that registers.
          lock (this) {
            if (CommandShouldBeQueued(depiMessage.Command) && !HasEntry(depiMessage.MessagePrefix)) {
              logger.Value.Debug("Add message to queue");
              SerializedMessage physicalMessage = new SerializedMessage(depiMessage.Command, depiMessage.Message, depiMessage.UserSid, depiMessage.Session, depiMessage.MessageAcl);

              messageQueue.QueueMessage(physicalMessage);
            }
          }
        }
      }
    }

    /// <summary>
    /// "SYSTRAY.STOP" is never queued, so it is dropped when nobody listens.
    /// </summary>
    private bool CommandShouldBeQueued(string command) {
      return command != "SYSTRAY.STOP";
    }

    /// <summary>
    /// Passes the message's user to the base message; see the requeue step in HandleMessage.
    /// </summary>
    private class HandleMessageContext : SerializedMessage {
      /// <summary>
      /// Initializes a new instance of the <see cref="HandleMessageContext" /> class.
      /// </summary>
      public HandleMessageContext(
        IMessageHandler messageHandler,
        string messagePrefix,
        string command,
        string message,
        string userSid,
        Session session,
        MessageAcl messageAcl
        ) : base(command, message, userSid, session, messageAcl) {
        this.MessageHandler = messageHandler;
        this.MessagePrefix = messagePrefix;
      }

      public IMessageHandler MessageHandler { get; private set; }
      public string MessagePrefix { get; private set; }
    }
  }
}
