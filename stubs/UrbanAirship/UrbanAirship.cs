// Stand-in for Urban Airship (Airship push SDK for Android): the shared UAirship with its push manager and message center inbox.
using System;

namespace UrbanAirship
{
    public class UAirship
    {
        static readonly UAirship shared = new UAirship();
        public static UAirship Shared() => shared;
        public Push.PushManager PushManager { get; } = new Push.PushManager();
        public RichPush.RichPushInbox Inbox { get; } = new RichPush.RichPushInbox();
    }
}

namespace UrbanAirship.Push
{
    public class PushManager
    {
        public bool UserNotificationsEnabled { get; set; }
        public string ChannelId { get; } = Guid.NewGuid().ToString();
    }
}

namespace UrbanAirship.RichPush
{
    public class RichPushInbox
    {
        public int UnreadCount { get; set; } // host: unread messages in the inbox
        public void StartInboxActivity() =>
            global::Android.App.Application.Context.StartActivity(new global::Android.Content.Intent("com.urbanairship.VIEW_RICH_PUSH_INBOX"));
    }
}
