// STAND-IN for the clrzmq API (namespace ZeroMQ) that the client's ServerConnection calls. It is
// not clrzmq: each call hands on to NetMQ, so the client really speaks ZeroMQ. Only the members
// that the client calls are here.
using System;
using System.Collections.Generic;
using System.Text;
using NetMQ;
using NetMQ.Sockets;

namespace ZeroMQ
{
    public enum SocketType
    {
        DEALER,
        PULL,
        PUSH
    }

    public class SocketEventArgs : EventArgs
    {
    }

    /// <summary>
    /// NetMQ keeps no context object; this one makes sockets and keeps their inproc names its own,
    /// as a clrzmq context does, by prefixing them with an id unique to it.
    /// </summary>
    public class ZmqContext : IDisposable
    {
        private readonly string inprocPrefix = "inproc://" + Guid.NewGuid() + "/";

        public static ZmqContext Create()
        {
            return new ZmqContext();
        }

        public ZmqSocket CreateSocket(SocketType type)
        {
            switch (type)
            {
                case SocketType.DEALER: return new ZmqSocket(new DealerSocket(), inprocPrefix);
                case SocketType.PULL: return new ZmqSocket(new PullSocket(), inprocPrefix);
                default: return new ZmqSocket(new PushSocket(), inprocPrefix);
            }
        }

        public void Dispose()
        {
        }
    }

    public class ZmqSocket : IDisposable
    {
        internal readonly NetMQSocket Socket;
        private readonly string inprocPrefix;

        internal ZmqSocket(NetMQSocket socket, string inprocPrefix)
        {
            Socket = socket;
            this.inprocPrefix = inprocPrefix;
        }

        private string OwnEndpoint(string endpoint)
        {
            return endpoint.StartsWith("inproc://") ? inprocPrefix + endpoint.Substring("inproc://".Length) : endpoint;
        }

        /// <summary>Raised by Poller.Poll when a message is waiting.</summary>
        public event EventHandler<SocketEventArgs> ReceiveReady;

        public void Connect(string endpoint)
        {
            Socket.Connect(OwnEndpoint(endpoint));
        }

        public void Bind(string endpoint)
        {
            Socket.Bind(OwnEndpoint(endpoint));
        }

        public void Send(string message, Encoding encoding)
        {
            Socket.SendFrame(encoding.GetBytes(message));
        }

        public string Receive(Encoding encoding)
        {
            return Socket.ReceiveFrameString(encoding);
        }

        internal bool DispatchIfReady(TimeSpan timeout)
        {
            if (!Socket.Poll(PollEvents.PollIn, timeout).HasIn())
                return false;
            ReceiveReady?.Invoke(this, new SocketEventArgs());
            return true;
        }

        public void Dispose()
        {
            Socket.Dispose();
        }
    }

    public class Poller : IDisposable
    {
        private static readonly TimeSpan Slice = TimeSpan.FromMilliseconds(10);
        private readonly List<ZmqSocket> sockets = new List<ZmqSocket>();

        public void AddSocket(ZmqSocket socket)
        {
            sockets.Add(socket);
        }

        /// <summary>Waits until at least one socket has a message, and raises ReceiveReady for it.</summary>
        public void Poll()
        {
            bool dispatched = false;
            while (!dispatched)
            {
                foreach (var socket in sockets)
                    dispatched |= socket.DispatchIfReady(Slice);
            }
        }

        public void Dispose()
        {
        }
    }
}
