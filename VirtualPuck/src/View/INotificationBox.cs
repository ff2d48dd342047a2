/*
 * Interface for a notification box whose only operation is Show.
 */
namespace VirtualPuck.View
{
    public interface INotificationBox
    {
        void Show();
    }
}
