/*
 * Common shape of messages: each exposes message_type and client_id strings.
 */
namespace VirtualPuck.Messages
{
    public interface IVirtualPuckMessage
    {
        string message_type { get; }
        string client_id { get; }
    }
}
