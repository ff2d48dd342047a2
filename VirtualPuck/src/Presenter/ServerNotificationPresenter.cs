/*
 * Links the view model's ServerNotificationReceived event to
 * NotificationBoxShower.OpenNotificationBox in its constructor and keeps no state of its own.
 */
using VirtualPuck.Application;
using VirtualPuck.ViewModel;

namespace VirtualPuck.Presenter
{
    public class ServerNotificationPresenter
    {
        public ServerNotificationPresenter(IMainViewModel viewModel, NotificationBoxShower notificationShower)
        {
            viewModel.ServerNotificationReceived += notificationShower.OpenNotificationBox;
        }
    }
}
