// The pipe protocol core that 103's host pipes and the client proxies call and no SystemSpeedup file
// declares (PrivacyPal's 053 has its own for its own contract types): one message per line, "id#" followed
// by the message as "TypeName:json"; id 0 is the greeting a host pipe sends when a client connects.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Newtonsoft.Json;

namespace Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes
{
    /// <summary>
    /// Holds one message and turns it into and back from "TypeName:json" text; the type name is the
    /// simple class name, looked up in a table that ContractExtensions fills.
    /// </summary>
    [Serializable]
    public class MessageEnvelope
    {
        /// <summary>
        /// Empty until ContractExtensions is first used, so a Deserialize call before that resolves
        /// nothing. The table is replaced as a whole rather than edited, so a reader sees either
        /// the old table or the new one.
        /// </summary>
        private static Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public Message Message { get; set; }

        public static void AdditionalTypes(IEnumerable<Type> types)
        {
            var map = new Dictionary<string, Type>();
            // The filter checks the map while it is being filled. Among types sharing a simple
            // name, the first one wins and the rest can never be read.
            foreach (var type in types.Where(t => !map.ContainsKey(t.Name)))
                map.Add(type.Name, type);
            _types = map;
        }

        public static MessageEnvelope Deserialize(string msg)
        {
            var envelope = new MessageEnvelope();
            // The first colon splits the name from the JSON, so colons inside the JSON are kept.
            // The check i > 0 rejects an empty name such as ":{}", and a null msg throws here.
            var i = msg.IndexOf(':');
            // An unknown name leaves Message null for callers to check; JSON errors from the next
            // line are not caught in this method.
            if (i > 0 && _types.TryGetValue(msg.Substring(0, i), out var type))
                envelope.Message = (Message)JsonConvert.DeserializeObject(msg.Substring(i + 1), type);
            else
                Log.Error(LogModule.Communication, "Deserialize - unknown message type: " + msg);
            return envelope;
        }

        /// <summary>
        /// Message must be set; the runtime type's simple name is written, which is the key
        /// Deserialize looks up.
        /// </summary>
        public string Serialize() => Message.GetType().Name + ":" + JsonConvert.SerializeObject(Message);
    }

    public static class ContractExtensions
    {
        /// <summary>
        /// Accumulates the types of every registered assembly; Union drops a type that is
        /// registered twice.
        /// </summary>
        private static Type[] _types = new Type[0];

        static ContractExtensions()
        {
            // Runs before any ContractExtensions member is first used, so this assembly's types
            // are known before other assemblies add theirs.
            RegisterAdditionalTypes(typeof(ContractExtensions).Assembly);
        }

        /// <summary>Makes the [Serializable] types of the assembly known to the envelope, by simple name.</summary>
        public static void RegisterAdditionalTypes(this Assembly asm)
        {
            // Only public types marked [Serializable], counting inherited attributes, become
            // readable message types.
            _types = _types.Union(asm.GetTypes().Where(t => t.IsPublic && t.GetCustomAttributes(typeof(SerializableAttribute), true).Any())).ToArray();
            // Rebuilds the whole table from the accumulated list, so assemblies registered earlier
            // stay known.
            MessageEnvelope.AdditionalTypes(_types);
        }

        /// <summary>
        /// Gives the same "TypeName:json" text as Serialize, without the "id#" prefix that framing
        /// adds.
        /// </summary>
        public static string CreateXml(this Message message) => new MessageEnvelope { Message = message }.Serialize();

        /// <summary>Reads a reply; an empty or unreadable one gives a T whose Response is ConnectionError or Error.</summary>
        public static T CreateResponse<T>(this string xml) where T : DefaultResponse, new()
        {
            if (string.IsNullOrEmpty(xml))
                return new T { Response = EResponse.ConnectionError };
            try
            {
                // An unknown type name gives a null Message, which casts to null and falls back to
                // Error. A message of another type throws InvalidCastException and is handled by
                // the catch below.
                return (T)MessageEnvelope.Deserialize(xml).Message ?? new T { Response = EResponse.Error };
            }
            catch (Exception)
            {
                Log.Error(LogModule.Communication, "CreateResponse: can't read <" + typeof(T).FullName + ">: " + xml);
                return new T { Response = EResponse.Error };
            }
        }

        /// <summary>
        /// Expects only the body, after ParseMessage has removed the "id#" prefix.
        /// </summary>
        public static MessageEnvelope Wrap(this string xml) => MessageEnvelope.Deserialize(xml);
    }

    /// <summary>Frames messages and, on the client side, sends them over one pipe and matches replies by id.</summary>
    public class MessageCoordinator : IDisposable
    {
        /// <summary>
        /// Static, so ids are unique across all coordinators in the process. Interlocked makes the
        /// first id 1, which keeps request ids away from the greeting's 0.
        /// </summary>
        private static long _packetId;
        /// <summary>
        /// Maps each waiting request id to its wake-up event and a one-slot array that ReadLoop
        /// writes the reply into; the slot starts empty, so an unanswered request returns empty.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<ManualResetEvent, string[]>> _queue = new Dictionary<string, KeyValuePair<ManualResetEvent, string[]>>();
        private NamedPipeClientStream _sender;
        private StreamReader _reader;
        private Thread _readerLoop;

        public static string AssembleNewMessage(string message, out string id)
        {
            id = Interlocked.Increment(ref _packetId).ToString();
            return AssembleResponse(message, id);
        }

        /// <summary>
        /// Every message must end in CRLF because the reader splits on lines. For example,
        /// "Ping:{}" with id "5" becomes "5#Ping:{}\r\n", and text that already ends in CRLF gets
        /// no second one.
        /// </summary>
        public static string AssembleResponse(string message, string id) =>
            id + '#' + message + (message.EndsWith("\r\n") ? "" : "\r\n");

        public static string ParseMessage(string message, out string id)
        {
            // The first '#' ends the id, so a '#' inside the body is kept. "12#Pong:{}" gives id
            // "12" and body "Pong:{}"; null, empty, no '#' or a leading '#' give an empty id and
            // body.
            var i = string.IsNullOrEmpty(message) ? -1 : message.IndexOf('#');
            id = i > 0 ? message.Substring(0, i) : string.Empty;
            return i > 0 ? message.Substring(i + 1) : string.Empty;
        }

        /// <summary>Connects and returns the host's greeting (id 0); empty when there is none within the timeout.</summary>
        public string Connect(string pipeName, int timeout)
        {
            // Drops any earlier pipe and wakes its waiting senders, so one coordinator holds at
            // most one connection.
            Disconnect();
            try
            {
                _sender = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.WriteThrough | PipeOptions.Asynchronous);
                // Waits up to timeout milliseconds, and the greeting read below may take as long
                // again, so Connect can block for about twice the timeout.
                _sender.Connect(timeout);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Communication, "MessageCoordinator Connect error: " + ex.Message);
                Disconnect();
                return string.Empty;
            }
            _reader = new StreamReader(_sender, Encoding.UTF8);
            string id = null, greeting = null;
            // ReadLine has no timeout, so the greeting is read on its own thread and bounded by
            // Join. On a timeout, Disconnect disposes the reader, and the exception that ends the
            // blocked read is swallowed.
            var read = new Thread(() => { try { greeting = ParseMessage(_reader.ReadLine(), out id); } catch (Exception) { } }) { IsBackground = true };
            read.Start();
            // The first line must carry id 0 and a non-empty body; anything else counts as a
            // failed connect.
            if (!read.Join(timeout) || id != "0" || string.IsNullOrEmpty(greeting))
            {
                Disconnect();
                return string.Empty;
            }
            // Started only after the greeting thread has finished, so the two threads never read
            // the shared reader at the same time.
            _readerLoop = new Thread(ReadLoop) { IsBackground = true, Name = "readerLoop" };
            _readerLoop.Start();
            return greeting;
        }

        private void ReadLoop()
        {
            try
            {
                string line;
                // Ends when the host closes the pipe, making ReadLine return null, or when
                // Disconnect disposes the reader. Senders still waiting are not woken here and
                // return after their own timeout.
                while ((line = _reader?.ReadLine()) != null)
                {
                    var response = ParseMessage(line, out var id);
                    lock (_queue)
                        if (_queue.TryGetValue(id, out var watch))
                        {
                            watch.Value[0] = response;
                            watch.Key.Set();
                        }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.Communication, "MessageCoordinator read loop ended: " + ex.Message);
            }
        }

        public bool IsConnected() => _sender != null && _sender.IsConnected;

        /// <summary>Sends one message and waits for the reply with the same id; empty on timeout.</summary>
        public string Send(string message, int timeout)
        {
            if (_sender == null)
                return string.Empty;
            message = AssembleNewMessage(message, out var id);
            var watch = new KeyValuePair<ManualResetEvent, string[]>(new ManualResetEvent(false), new[] { string.Empty });
            // Registered before writing, so a reply that comes back before WaitOne still finds its
            // entry, and the event stays set for the wait.
            lock (_queue) _queue.Add(id, watch);
            try
            {
                var bytes = Encoding.UTF8.GetBytes(message);
                _sender.Write(bytes, 0, bytes.Length);
                _sender.Flush();
                // The wait result is ignored; a timeout just leaves the slot empty, which is what
                // Send returns.
                watch.Key.WaitOne(timeout);
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.Communication, "MessageCoordinator send failed: " + ex.Message);
            }
            // Always removed, so timed-out requests do not pile up and a late reply is dropped.
            lock (_queue) _queue.Remove(id);
            return watch.Value[0];
        }

        public void Disconnect()
        {
            _reader?.Dispose();
            _sender?.Dispose();
            _reader = null;
            _sender = null;
            // Waking every waiter makes blocked Send calls return at once with their still-empty
            // slot.
            lock (_queue)
                foreach (var watch in _queue.Values)
                    watch.Key.Set();
        }

        public void Dispose() => Disconnect();
    }

    public static class PipeServiceHelper
    {
        /// <summary>
        /// CharSet.Unicode binds this to the wide-character entry point, WaitNamedPipeW.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool WaitNamedPipe(string name, uint timeout);

        /// <summary>Polls until the response is no longer InProgress; int.MinValue as timeout waits without end.</summary>
        public static DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, int pollIntervall, int timeout, Action<DefaultResponse> loopAction = null)
        {
            // With int.MinValue the loop never counts down. With timeout 1000 and interval 300, it
            // polls with 1000, 700, 400 and 100 left, reaches -200, and throws. A timeout of zero
            // or below throws without polling, and an interval of 0 never uses up a finite
            // timeout.
            while (timeout == int.MinValue || timeout > 0)
            {
                var response = poll();
                if (response != null && response.Response != EResponse.InProgress)
                    return response;
                // A null response counts as still in progress but is not passed to loopAction.
                if (response != null)
                    loopAction?.Invoke(response);
                Thread.Sleep(pollIntervall);
                if (timeout != int.MinValue)
                    timeout -= pollIntervall;
            }
            throw new TimeoutException("Timeout: " + poll.Method.Name);
        }

        /// <summary>Whether a host serves the pipe (on Unix the pipe is a socket file in the temp folder).</summary>
        public static bool PipeExists(string pipeName, uint timeout)
        {
            // On this branch the timeout is not used; the only check is whether the socket file
            // exists.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return File.Exists(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName));
            // Returns false at once if no pipe of that name exists; otherwise it waits up to
            // timeout milliseconds for a free instance.
            return WaitNamedPipe(@"\\.\pipe\" + pipeName, timeout);
        }
    }
}
