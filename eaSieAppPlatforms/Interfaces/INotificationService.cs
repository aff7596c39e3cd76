/*
 * Shows a notification with the sender and the message text.
 */
namespace eaSieAppPlatforms.Interfaces
{
    public interface INotificationService
    {
        void Notify(string sender, string message);
    }
}
