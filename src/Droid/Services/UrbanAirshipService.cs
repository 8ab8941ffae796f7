/*
 * Wraps the shared UAirship instance for the message inbox, the unread count, the push channel id
 * and the user notification switch. Failures are reported through RollbarHelper and replaced with
 * 0, an empty string or false. Separately, a flag in Android default shared preferences records
 * that the notification setting was overridden. The class is registered with the Xamarin.Forms
 * dependency service.
 */
using SelsaFen.Helpers;
using SelsaFen.Interfaces;
using System;
using Android.Content;
using UrbanAirship;

[assembly: Xamarin.Forms.Dependency(typeof(SelsaFen.Droid.Services.UrbanAirshipService))]

namespace SelsaFen.Droid.Services
{
    internal class UrbanAirshipService : IUrbanAirshipService
    {
        [Obsolete]
        public void ShowInbox()
        {
            try
            {
                UAirship.Shared().Inbox.StartInboxActivity();
            }
            catch(Exception e)
            {
                RollbarHelper.SendRollbarData(e);
            }
        }

        public void CloseInbox()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
            }
        }

        public int GetUnreadMessageCount()
        {
            try
            {
                // Reads the count from the shared UAirship instance each time. If the instance or
                // inbox is unavailable, the exception is reported and 0 is returned.
                return UAirship.Shared().Inbox.UnreadCount;
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
                return 0;
            }
        }

        public string GetCurrentChannel()
        {
            try
            {
                return UAirship.Shared().PushManager.ChannelId;
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
                return string.Empty;
            }
        }

        public void ToggleNotificationsEnabled(bool enabled)
        {
            try
            {
                // Switches user-facing notifications on the push manager. Reading them back goes
                // through NotificationsEnabled.
                UAirship.Shared().PushManager.UserNotificationsEnabled = enabled;
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
            }
        }

        public bool NotificationsEnabled()
        {
            try
            {
                // The null check avoids reading the switch when no push manager exists and returns
                // false in that case.
                return UAirship.Shared().PushManager != null && UAirship.Shared().PushManager.UserNotificationsEnabled;
            }
            catch(Exception e)
            {
                RollbarHelper.SendRollbarData(e);
                return false;
            }
        }

		/// <summary>
		/// Only ever writes true. Nothing in this class clears the flag, and unlike the other
		/// members this is not wrapped in a try block.
		/// </summary>
		public void OverrideNotificationsEnabled()
		{
			var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
			var prefEditor = prefs.Edit();
			prefEditor.PutBoolean("notificationsEnabledOverridden", true);
			prefEditor.Apply();
		}

		public bool NotificationsOverridden()
		{
			var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
			// Defaults to false until OverrideNotificationsEnabled has run.
			return prefs.GetBoolean("notificationsEnabledOverridden", false);
		}
	}
}
