/*
 * Keeps one ZeroMQ DEALER connection to a TCP server on its own background thread, and lets other
 * threads send strings and register handlers for the strings that come back. Callers never touch
 * the server socket. They queue outgoing strings and push an "OUTBOUND" or "STOP" command over an
 * in-process PUSH/PULL pair. The polling thread pulls that command and either drains the queue
 * onto the server socket or ends its loop. Before Start the push socket is null, so commands are
 * dropped, but queued strings stay queued until a later OUTBOUND drains them. When the loop ends,
 * the polling thread disposes the sockets and the context.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using NLog;
using VirtualPuck.Utils;
using ZeroMQ;

namespace VirtualPuck.Model
{
	public class ServerConnection : IServerConnection, System.IDisposable
	{
		
		private static Logger logger = LogManager.GetCurrentClassLogger();
		
		private static Encoding ENCODING = Encoding.UTF8;

		private string serverEndpoint;
		private ZmqContext zmqContext;
		private ZmqSocket serverSocket;
		private ZmqSocket commandPullSocket;
		private ZmqSocket commandPushSocket;
		private Poller poller;
		private Thread thread;
		/// <summary>
		/// Filled by any caller thread in SendString and emptied only by the polling thread while
		/// it handles an OUTBOUND command.
		/// </summary>
		private BlockingQueue<string> outboundMessageStrings;

		/// <summary>
		/// Each handler runs on the polling thread, in the order it was added, for every received
		/// message.
		/// </summary>
		private List<System.Action<string>> messageStringHandlers;

		/// <summary>
		/// Set true in Run and set false by the STOP command, both on the polling thread.
		/// </summary>
		private bool keepPolling;
		private readonly object commandPushLock = new object();
		
		public ServerConnection(string address, int port)
		{
			serverEndpoint = "tcp://" + address + ":" + port;

			outboundMessageStrings = new BlockingQueue<string>();
			messageStringHandlers = new List<System.Action<string>>();
		}

		public virtual void Start()
		{
			// Connect runs on the caller's thread before the polling thread exists, so every
			// socket is ready before Run first polls.
			Connect();
			
			thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Name = "VP Server Connection";
			thread.Start();
		}
		
		public virtual void SendString(string str)
		{
			outboundMessageStrings.Enqueue(str);
			// The command only wakes the polling thread. One OUTBOUND drains everything queued, so
			// a later command may find the queue already empty.
			SendInternalCommand("OUTBOUND");
		}

		public virtual void OnString(System.Action<string> action)
		{
			messageStringHandlers.Add(action);
		}
		
		public virtual void Stop()
		{
			// Returns before the loop has ended; Dispose joins the thread to wait for it.
			SendInternalCommand("STOP");
		}

		private void SendInternalCommand(string command)
		{
			// The push socket is not thread-safe, so callers take turns with each other and with its
			// disposal. Once the polling thread has nulled it, sends and stops are silently dropped.
			lock (commandPushLock)
			{
				commandPushSocket?.Send(command, ENCODING);
			}
		}
		
		private void Connect()
		{
			zmqContext = ZmqContext.Create();

			serverSocket = zmqContext.CreateSocket(SocketType.DEALER);
			serverSocket.Connect(serverEndpoint);
			
			commandPullSocket = zmqContext.CreateSocket(SocketType.PULL);
			commandPushSocket = zmqContext.CreateSocket(SocketType.PUSH);
			
			// Binding and connecting to the same inproc address pairs the two command sockets
			// within this context.
			commandPullSocket.Bind("inproc://vpclient-internal-comm");
			commandPushSocket.Connect("inproc://vpclient-internal-comm");

			serverSocket.ReceiveReady += ServerSocketOnReceiveReady;
			commandPullSocket.ReceiveReady += CommandPullSocketOnReceiveReady;
		
			poller = new Poller();
			poller.AddSocket(serverSocket);
			poller.AddSocket(commandPullSocket);
			
		}

		private void Run()
		{
			logger.Debug("Running");
			keepPolling = true;
			while (keepPolling)
			{
				try
				{
					// Each Poll raises the ReceiveReady handlers of the ready sockets. An
					// exception is logged and the loop carries on, so only a STOP command ends it.
					poller.Poll();
				}
				catch (System.Exception exception)
				{
					logger.ErrorException("Error in ServerConnection polling", exception);
				}
			}
			logger.Debug("Polling loop exited, disposing internal ZMQ sockets");

			commandPullSocket.Dispose();
			commandPullSocket = null;
			// Disposing under the lock lets a send already running on another thread finish first;
			// later sends see null and are skipped.
			lock (commandPushLock)
			{
				commandPushSocket.Dispose();
				commandPushSocket = null;
			}
			serverSocket.Dispose();
			serverSocket = null;

			logger.Debug("Disposing ZMQ context");
			zmqContext.Dispose();
			zmqContext = null;

			logger.Debug("Exiting run.");
		}

		private void CommandPullSocketOnReceiveReady(object sender, SocketEventArgs socketEventArgs)
		{
			string command = commandPullSocket.Receive(ENCODING);
			
			if (command == "OUTBOUND")
			{
				logger.Trace("Processing outbound messages");
				// Drains until empty, including strings enqueued while draining.
				while(outboundMessageStrings.Count() > 0)
				{
					var messageString = outboundMessageStrings.Dequeue();
					logger.Debug("SENDING message: {0}", messageString);
					serverSocket.Send(messageString, ENCODING);
				}
			}
			else if (command == "STOP")
			{
				logger.Debug("Received STOP command; flagging poller loop to exit");
				// Takes effect once the current Poll returns and the loop condition is checked
				// again.
				keepPolling = false;
			}
			else
			{
				logger.Error("UNEXPECTED INTERNAL COMMAND {0}", command);
			}

		}

		private void ServerSocketOnReceiveReady(object sender, SocketEventArgs socketEventArgs)
		{
			string messageString = serverSocket.Receive(ENCODING);
			logger.Debug("RECEIVED message: {0}", messageString);
			// Each handler's exception is caught separately, so later handlers still receive the
			// message.
			messageStringHandlers.ForEach(handler =>
			{
				try
				{
					handler(messageString);
				}
				catch (System.Exception exception)
				{
					logger.ErrorException("Problem while handling incoming message: " + messageString, exception);
				}
			});
		}

		private bool disposedValue = false; // To detect redundant calls

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// The poller is null until Start has been called, and then the queue is left
					// undisposed as well. A started connection is stopped, and its polling thread,
					// which releases the sockets and the context, is awaited first.
					if (poller != null)
					{
						Stop();
						// Waits until Run has released the sockets and the context before the
						// poller is disposed.
						thread.Join();
						poller.Dispose();
						outboundMessageStrings.Dispose();
					}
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
