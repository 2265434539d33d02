/*
 * Queues notification messages per user session in a process-wide list and hands them out one at a
 * time. NewMessage appends to the shared static store, and GetMessages removes and returns the
 * oldest matching message for the session. On an instance's first GetMessages call, it checks the
 * General "Updated" setting. If that setting is yes, it resets it and queues an update notice for
 * the session before reading.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public static class NotificationServicePersistentStorage
    {
        /// <summary>
        /// The list is shared by all service instances and threads, and every access locks on the
        /// list itself.
        /// </summary>
        private static readonly List<NotificationMessageResponse> _messages = new List<NotificationMessageResponse>();

        public static void AddMessage(NotificationMessageResponse newMessage)
        {
            lock (_messages)
            {
                _messages.Add(newMessage);
            }
        }

        public static List<NotificationMessageResponse> GetMessages(int sessionId)
        {
            var user = new List<NotificationMessageResponse>();

            lock (_messages)
            {
                if (_messages.Count > 0)
                {
                    // Walking backwards keeps indices valid while RemoveAt shifts later items, so
                    // the result comes out newest first. For example, queued A, B, C for one
                    // session yield C, B, A.
                    for (var i = _messages.Count - 1; i >= 0; i--)
                    {
                        if (_messages[i].SessionId == sessionId)
                        {
                            user.Add(_messages[i]);
                            _messages.RemoveAt(i);
                        }
                    }
                }
            }
            return user;
        }

        public static NotificationMessageResponse GetFirstMessage(int sessionId)
        {
            lock (_messages)
            {
                // Finds the earliest-added message for the session and skips null entries.
                var message = _messages.FirstOrDefault(m => m != null && m.SessionId == sessionId);
                if (message != null)
                {
                    _messages.Remove(message);
                    return message;
                }
            }
            
            return null;
        }
    }

    public class NotificationService : HostPipeService, INotificationService
    {
        /// <summary>
        /// The flag is held per instance, so each new service object runs the update check once, on
        /// its first GetMessages call.
        /// </summary>
        private bool _firstMessageRequest = true;

        [Dependency]
        public ISettingsService SettingsService { get; set; }

        private void PrepareMessageRequests(int sessionId)
        {
            // The flag is cleared before the settings check, so the check runs only once even when
            // the setting is not yes.
            _firstMessageRequest = false;

            if (SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.General, Key = "Updated", Default = DefaultValue.No }).Value != DefaultValue.Yes)
            {
                return;
            }

            // The setting is reset before queuing, so the update notice is produced once rather
            // than on each later instance's first request.
            SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.General, Key = "Updated", Value = DefaultValue.No });
            NewMessage(new NotificationNewMessageArgs { MessageId = NotificationMessageId.DalrotiaUpdated, SessionId = sessionId, MessageParams = new List<string>() });
        }

        public NotificationCommandResponse NewMessage(NotificationNewMessageArgs args)
        {
            var messageResponse = new NotificationMessageResponse
                                      {
                                          MessageId = args.MessageId,
                                          SessionId = args.SessionId,
                                          MessageParams = args.MessageParams
                                      };
                                          

            NotificationServicePersistentStorage.AddMessage(messageResponse);

            return new NotificationCommandResponse { Result = NotificationCommandResult.Completed };
        }

        public NotificationMessagesResponse GetMessages(NotificationGetMessagesArgs args)
        {
            if (_firstMessageRequest)
            {
                PrepareMessageRequests(args.SessionId);
            }

            var response = new NotificationMessagesResponse {Messages = new List<NotificationMessageResponse>()};

            // At most one message is returned per call, so callers must poll repeatedly to drain
            // the queue.
            var message = NotificationServicePersistentStorage.GetFirstMessage(args.SessionId);
            if (message != null)
            {
                // A new response object is built, but MessageParams still refers to the stored
                // message's list.
                response.Messages.Add(new NotificationMessageResponse
                {
                    MessageId =  message.MessageId,
                    SessionId = message.SessionId,
                    MessageParams = message.MessageParams
                });
            }

            return response;
        }
    }
}
