/*
 * Stands in for the two network services the client talks to, so tests can drive it over real
 * loopback sockets. RegistryPeer serves HTTP on a background thread, logging each JSON request and
 * replying with whatever its Answer function returns. ServerPeer runs a ZeroMQ ROUTER on its own
 * thread, logging each incoming JSON frame and forwarding queued replies to the last sender.
 * RegistryPeer.Locating ties the two together. Tests take what the client sent from the blocking
 * queues and dispose the peers to stop their threads.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json.Linq;

namespace VirtualPuck.Tests.VirtualPuck
{
    /// <summary>Picks a free port on this machine.</summary>
    public static class FreePort
    {
        public static int Next()
        {
            // Port 0 lets the operating system choose an unused ephemeral port; the listener
            // exists only long enough to learn which one.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// Plays the room registry: an HTTP endpoint on this machine that answers each posted message
    /// with Answer(request).
    /// </summary>
    public class RegistryPeer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly int Port = FreePort.Next();
        public readonly BlockingCollection<JObject> Requests = new BlockingCollection<JObject>();
        /// <summary>
        /// Read on the serving thread for every request, so a test can swap it after construction;
        /// the default replies with an unknown message type.
        /// </summary>
        public Func<JObject, object> Answer = request => new { message_type = "unknown" };

        /// <summary>A registry that places every code in the room that server plays.</summary>
        public static RegistryPeer Locating(ServerPeer server)
        {
            // Answers every request the same way, whatever its content, pointing the client at the
            // given server's loopback port.
            return new RegistryPeer
            {
                Answer = request => new { message_type = "server_location", code = "1234", host = "127.0.0.1", port = server.Port }
            };
        }

        public RegistryPeer()
        {
            listener.Prefixes.Add("http://localhost:" + Port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Throws once Dispose closes the listener, which is how the loop ends.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                Requests.Add(request);
                // The answer is serialized through JObject, so an anonymous object becomes JSON
                // keyed by its property names.
                var body = Encoding.UTF8.GetBytes(JObject.FromObject(Answer(request)).ToString());
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    /// <summary>
    /// Plays the room's display server: a ZeroMQ ROUTER on this machine that records what the client
    /// sends and sends it messages back.
    /// </summary>
    public class ServerPeer : IDisposable
    {
        public readonly int Port = FreePort.Next();
        public readonly BlockingCollection<JObject> Received = new BlockingCollection<JObject>();
        private readonly BlockingCollection<object> outbox = new BlockingCollection<object>();
        private readonly Thread thread;
        private volatile bool running = true;
        private byte[] client;

        public ServerPeer()
        {
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        private void Run()
        {
            // The socket is created, used and disposed only on this thread, since NetMQ sockets
            // are not thread-safe; other threads reach it through the outbox.
            using (var router = new RouterSocket())
            {
                router.Bind("tcp://127.0.0.1:" + Port);
                while (running)
                {
                    var message = new NetMQMessage();
                    // The 20 ms timeout keeps the loop checking running and the outbox even while
                    // the client is silent.
                    if (router.TryReceiveMultipartMessage(TimeSpan.FromMilliseconds(20), ref message))
                    {
                        // A ROUTER puts the sender's identity in the first frame; the latest
                        // identity becomes the reply target, and the JSON is read from the last
                        // frame.
                        client = message[0].ToByteArray();
                        Received.Add(JObject.Parse(message.Last.ConvertToString(Encoding.UTF8)));
                    }
                    // Replies queued before the client has sent anything wait here until a first
                    // message supplies an identity to address.
                    while (client != null && outbox.TryTake(out object reply))
                    {
                        router.SendMoreFrame(client).SendFrame(JObject.FromObject(reply).ToString());
                    }
                }
            }
        }

        public void Send(object message) => outbox.Add(message);

        /// <summary>The next message of the given type that the client sent, or null after 10 s.</summary>
        public JObject Next(string messageType)
        {
            // Each wait is up to 10 s from the previous message, so a steady flow of other types
            // stretches the total; messages of other types are consumed and dropped.
            while (Received.TryTake(out JObject message, 10000))
            {
                if ((string)message["message_type"] == messageType) return message;
            }
            return null;
        }

        public void Dispose()
        {
            // The loop sees the flag within one 20 ms poll; Join then waits until the socket has
            // been disposed.
            running = false;
            thread.Join();
        }
    }
}
