/*
 * Creates a new, not yet started ServerConnection for an address and port on each call.
 */
namespace VirtualPuck.Model
{
	public class ServerConnectionFactory
	{
		public virtual IServerConnection OpenConnection(string address, int port)
		{
			return new ServerConnection(address, port);
		}
	}
}
