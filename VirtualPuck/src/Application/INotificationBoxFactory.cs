/*
 * Creates a notification box for a message, hiding the concrete view type.
 */
using System;
using VirtualPuck.View;

namespace VirtualPuck.Application
{
    public interface INotificationBoxFactory
    {
        INotificationBox CreateNotificationBox(String message);
    }
}
