/*
 * Builds a concrete NotificationBox view showing the given message, behind the factory interface.
 */
using VirtualPuck.View;

namespace VirtualPuck.Application
{
    public class NotificationBoxFactory : INotificationBoxFactory
    {
        public INotificationBox CreateNotificationBox(string message)
        {
            return new NotificationBox(message);
        }
    }
}
