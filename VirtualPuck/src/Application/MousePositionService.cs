/*
 * Streams the local mouse position and cursor icon type to a server over UDP. Start records the
 * primary screen size, resolves the host, connects a UDP client and starts a 20 ms timer. Each
 * tick takes a new sample and sends the raw bytes of the sample structure only when the position
 * or cursor type changed. Stop pauses the timer, and Dispose releases the timer, the cursor helper
 * and the client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Timers;
using MouseInfo;
using NLog;
using Timer = System.Timers.Timer;

namespace VirtualPuck.Application
{
    public class MousePositionService : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly Timer timer = new Timer();

        private MouseSample sample;
        private MouseInfoProvider mouseInfo = new MouseInfoProvider();
        private UdpClient client;
        private IPEndPoint udpEndPoint;

        private bool disposedValue;

        ~MousePositionService() {
            timer.Enabled = false;
        }

        public virtual void Start(string mediaScapeAddress, int mouseUdpPort) {
            SampleScreenBounds();
            IPAddress[] serverAddress = Dns.GetHostAddresses(mediaScapeAddress);
            // Only the first address returned by DNS is used.
            udpEndPoint = new IPEndPoint(serverAddress[0], mouseUdpPort);
            client = new UdpClient();
            // Connecting fixes the default remote endpoint, which lets TransmitMouse call Send
            // without one.
            client.Connect(udpEndPoint);
            // 20 ms allows up to 50 samples a second.
            timer.Interval = 20;
            timer.Elapsed += Tick;
            timer.Enabled = true;
        }

        //Generate screen sample of total desktop bounds
        public void SampleScreenBounds() 
        {
            // Only the primary screen's size is recorded, even when several monitors are attached.
            sample.Width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            sample.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
        }
    
        //Returns true if we need to send a message, false if the mouse hasn't actually changed.
        public bool SampleMouse()
        {
            //Sample mouse
            int newX = System.Windows.Forms.Cursor.Position.X;
            int newY = System.Windows.Forms.Cursor.Position.Y;
            int newCursor = (int)mouseInfo.GetCursorIconType();

            // The stored sample changes only here, so a tick with no movement and the same cursor
            // sends nothing.
            if (newX != sample.X || newY != sample.Y || newCursor != sample.CursorType)
            {
                sample.X = newX;
                sample.Y = newY;
                sample.CursorType = newCursor;
                return true;
            }
            
            return false;
        }

        public void TransmitMouse() {
            // The datagram is the sample's unmanaged layout byte for byte, sized by
            // Marshal.SizeOf.
            var rawMouseInfo = new Byte[Marshal.SizeOf(typeof(MouseSample))];
            GCHandle pinStructure = GCHandle.Alloc(sample, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(pinStructure.AddrOfPinnedObject(), rawMouseInfo, 0, rawMouseInfo.Length);
                client.Send(rawMouseInfo, rawMouseInfo.Length);
            }
            finally
            {
                // Freeing in finally releases the pinned handle even when Send throws.
                pinStructure.Free();
            }
        }

        public void Stop()
        {
            // Only the timer stops; the UDP client stays open until Dispose.
            timer.Enabled = false;
        }

        private void Tick(object obj, ElapsedEventArgs e)
        {
            // Timer ticks run on thread pool threads and can overlap when a send is slow, so they
            // take turns with the sample.
            lock (this)
            {
                if (SampleMouse())
                {
                    TransmitMouse();
                }
            }
        }


        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    timer.Dispose();
                    mouseInfo.Dispose();
                    client?.Close();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
