/*
 * Push message features: the inbox, the unread count, the channel, and turning notifications on,
 * off or overridden.
 */
namespace SelsaFen.Interfaces
{
    public interface IUrbanAirshipService
    {
        void ShowInbox();
        int GetUnreadMessageCount();
        string GetCurrentChannel();
        void ToggleNotificationsEnabled(bool enabled);
        bool NotificationsEnabled();
        void OverrideNotificationsEnabled();
        bool NotificationsOverridden();
    }
}
