/*
 * Each call creates a new notification box through the factory and shows it, keeping no reference
 * to boxes already shown.
 */
using VirtualPuck.View;

namespace VirtualPuck.Application
{
    public class NotificationBoxShower
    {
        private readonly INotificationBoxFactory dialogFactory;

        public NotificationBoxShower(INotificationBoxFactory dialogFactory)
        {
            this.dialogFactory = dialogFactory;
        }

        public virtual void OpenNotificationBox(string message)
        {
            var notificationBox = dialogFactory.CreateNotificationBox(message);
            notificationBox.Show();
        }
    }
}
