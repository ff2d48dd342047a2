using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace VirtualPuck.Tests.Streamer
{
    /// <summary>The receiving end of a stream on this machine; reads the stand-in's records.</summary>
    public class StreamReceiver : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient client;
        private BinaryReader reader;

        public StreamReceiver()
        {
            listener.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public string Endpoint => "tcp://127.0.0.1:" + Port;

        /// <summary>True when a sender waits to be accepted.</summary>
        public bool Pending => client == null && listener.Pending();

        /// <summary>Reads one record: kind 1 is video, 2 is audio.</summary>
        public (byte Kind, long Pts, byte[] Payload) Read()
        {
            if (client == null)
            {
                client = listener.AcceptTcpClient();
                client.ReceiveTimeout = 10000;
                reader = new BinaryReader(client.GetStream());
            }
            byte kind = reader.ReadByte();
            long pts = reader.ReadInt64();
            return (kind, pts, reader.ReadBytes(reader.ReadInt32()));
        }

        /// <summary>True once the sender has closed the connection.</summary>
        public bool Closed()
        {
            try
            {
                while (true) Read();
            }
            catch (EndOfStreamException)
            {
                client.Close();
                client = null;
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            client?.Close();
            listener.Stop();
        }
    }
}
