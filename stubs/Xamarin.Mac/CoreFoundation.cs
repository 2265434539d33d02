// Stand-in for Xamarin.Mac (macOS frameworks): CoreFoundation's named message ports, which the
// installer uses between its elevated child process and the UI process. Here a local port is a
// loopback TCP listener whose port number is kept in a file named after the port, in the temp folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Foundation;

namespace CoreFoundation
{
    public delegate NSData CFMessagePortCallBack(int type, NSData data);

    public enum CFMessagePortSendRequestStatus
    {
        Success = 0,
        SendTimeout = -1,
        ReceiveTimeout = -2,
        IsInvalid = -3,
        TransportError = -4,
        BecameInvalidError = -5
    }

    public class CFAllocator
    {
        public static CFAllocator Default { get; } = new CFAllocator();
    }

    public class CFRunLoopSource : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>Port callbacks are delivered on the port's own thread here, not through the run loop.</summary>
    public class CFRunLoop
    {
        public static CFRunLoop Main { get; } = new CFRunLoop();
        public static NSString ModeCommon { get; } = new NSString("kCFRunLoopCommonModes");
        public void AddSource(CFRunLoopSource source, NSString mode) { }
        public void RemoveSource(CFRunLoopSource source, NSString mode) { }
    }

    public class CFMessagePort : IDisposable
    {
        private readonly string name;
        private TcpListener listener;
        private CFMessagePortCallBack callback;

        private CFMessagePort(string name) { this.name = name; }

        private static string PortFile(string name) =>
            Path.Combine(Path.GetTempPath(), "cfmessageport", name.Replace('/', '_'));

        public static CFMessagePort CreateLocalPort(string name, CFMessagePortCallBack callback, CFAllocator allocator = null)
        {
            var port = new CFMessagePort(name) { callback = callback, listener = new TcpListener(IPAddress.Loopback, 0) };
            port.listener.Start();
            Directory.CreateDirectory(Path.GetDirectoryName(PortFile(name)));
            File.WriteAllText(PortFile(name), ((IPEndPoint)port.listener.LocalEndpoint).Port.ToString());
            new Thread(port.Serve) { IsBackground = true }.Start();
            return port;
        }

        /// <summary>Null when no local port of that name exists, as on macOS.</summary>
        public static CFMessagePort CreateRemotePort(CFAllocator allocator, string name) =>
            name != null && File.Exists(PortFile(name)) ? new CFMessagePort(name) : null;

        public CFRunLoopSource CreateRunLoopSource() => new CFRunLoopSource();

        public CFMessagePortSendRequestStatus SendRequest(int msgid, NSData data, double sendTimeout, double rcvTimeout, NSString replyMode, out NSData returnData)
        {
            // The replyMode argument is ignored: the reply is read straight from the socket, while
            // CFMessagePort runs the run loop in that mode as it waits.
            returnData = null;
            try
            {
                using (var client = new TcpClient())
                {
                    client.SendTimeout = (int)(sendTimeout * 1000);
                    client.ReceiveTimeout = (int)(rcvTimeout * 1000);
                    client.Connect(IPAddress.Loopback, int.Parse(File.ReadAllText(PortFile(name))));
                    var stream = new BinaryWriter(client.GetStream());
                    // The data crosses as UTF-8 text through NSData.ToString, so bytes that are
                    // not valid UTF-8 arrive replaced, whereas CFMessagePort passes the bytes
                    // unchanged.
                    var bytes = data?.ToString() ?? string.Empty;
                    stream.Write(msgid);
                    stream.Write(bytes);
                    stream.Flush();
                    var reply = new BinaryReader(client.GetStream());
                    if (reply.ReadBoolean()) returnData = NSData.FromString(reply.ReadString());
                    return CFMessagePortSendRequestStatus.Success;
                }
            }
            catch (IOException) { return CFMessagePortSendRequestStatus.ReceiveTimeout; }
            catch (Exception e) when (e is SocketException || e is FormatException) { return CFMessagePortSendRequestStatus.IsInvalid; }
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                using (client)
                {
                    try
                    {
                        var reader = new BinaryReader(client.GetStream());
                        var msgid = reader.ReadInt32();
                        var reply = callback?.Invoke(msgid, NSData.FromString(reader.ReadString()));
                        var writer = new BinaryWriter(client.GetStream());
                        writer.Write(reply != null);
                        if (reply != null) writer.Write(reply.ToString());
                        writer.Flush();
                    }
                    catch (IOException) { }
                }
            }
        }

        public void Dispose()
        {
            if (listener == null) return;
            listener.Stop();
            listener = null;
            File.Delete(PortFile(name));
        }
    }
}
