/*
 * Puts the app through the states that show its own screens in place of the site: settings,
 * offline, low storage and an unsupported web view. Tests change the host's network, storage,
 * manufacturer and installed packages, relaunch through the launcher activity and wait with Shown
 * for the one expected modal. Dispose puts these settings back and pops the modals, so even a
 * failing test leaves a started app with the usual device for the tests that follow.
 */
using System.Linq;
using Android.Content.PM;
using Android.OS;
using SelsaFen.UIControls;
using SelsaFen.Views;
using UrbanAirship;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Context = Android.Content.Context;

namespace SelsaFen.Tests
{
    // The Settings page and the offline, low-storage and unsupported web view screens.
    public class ScreenTests : AppTest, System.IDisposable
    {
        /// <summary>
        /// Reads the current main page on each access, so the value follows a relaunch.
        /// </summary>
        static INavigation Navigation => Application.Current.MainPage.Navigation;

        /// <summary>
        /// Waits until the stack holds exactly one modal of type T, then returns it. With two
        /// modals, or one of another type, Until times out after about ten seconds.
        /// </summary>
        static T Shown<T>() where T : Page
        {
            Host.Until(() => Navigation.ModalStack.Count == 1 && Navigation.ModalStack[0] is T, typeof(T).Name);
            return (T)Navigation.ModalStack[0];
        }

        /// <summary>
        /// Starts the app again as the launcher would, so the start-up checks run on the host's
        /// current state.
        /// </summary>
        static void Launch() => Android.App.Activity.LaunchMainLauncher(typeof(App).Assembly);

        static void Closed() => Host.Until(() => Navigation.ModalStack.Count == 0, "the modal to close");

        [Fact]
        public void SettingsFromTheMenuShowsTheVersionAndItsSwitchKeepsTheUsersChoice()
        {
            Host.Tap(Host.Control<Image>("menuButtonIcon"));
            // The Settings row is the StackLayout in leftStack that holds a MenuLabel reading
            // Settings.
            var row = Host.Control<StackLayout>("leftStack").Children.OfType<StackLayout>()
                .First(r => r.Children.OfType<MenuLabel>().Any(l => l.Text == "Settings"));
            Host.Tap(row);
            var settings = Shown<SettingsPage>();
            Assert.Equal("Version 2.1.6", settings.FindByName<Label>("settingsVersionLabel").Text);
            var notifications = settings.FindByName<Switch>("enableNotificationsSwitch");
            Assert.True(notifications.IsToggled);
            // Turning the page's switch off turns push notifications off and changes the message
            // to say the app can't receive them.
            notifications.IsToggled = false;
            Assert.False(UAirship.Shared().PushManager.UserNotificationsEnabled);
            Assert.Equal("App can't receive notifications.", settings.FindByName<Label>("notificationsLabel").Text);
            // Tapping the logo closes settings, and the header switch then reads off as well.
            Host.Tap(settings.FindByName<Image>("settingsLogoImage"));
            Closed();
            var header = Host.Control<CustomSwitch>("settingsSwitch");
            Assert.False(header.IsToggled);

            // After a relaunch, push stays off, so the user's choice persists.
            Launch();
            Host.Settle();
            Assert.False(UAirship.Shared().PushManager.UserNotificationsEnabled);
            Host.Tap(row);
            settings = Shown<SettingsPage>();
            Assert.False(settings.FindByName<Switch>("enableNotificationsSwitch").IsToggled);
            // Turning notifications back on and tapping the profile image closes the page and
            // loads aboutus. The header switch then reads on.
            settings.FindByName<Switch>("enableNotificationsSwitch").IsToggled = true;
            Host.Tap(settings.FindByName<StackLayout>("settingsProfileImageStack"));
            Closed();
            Assert.Equal(Host.Server.Url + "aboutus", Host.LastLoaded);
            Assert.True(header.IsToggled);
        }

        [Fact]
        public void AStartOfflineOrLosingTheConnectionShowsTheOfflineScreenThatReloadsAndClosesWhenBackOnline()
        {
            // With no network at launch, the offline modal shows and closes by itself once the
            // network returns.
            Connectivity.HostSetNetworkAccess(NetworkAccess.None);
            Launch();
            Shown<AppOffline>();
            Connectivity.HostSetNetworkAccess(NetworkAccess.Internet);
            Closed();
            Host.Settle();
            // Losing the network while the app runs shows the offline modal again.
            Connectivity.HostSetNetworkAccess(NetworkAccess.None);
            var offline = Shown<AppOffline>();
            int reloads = Host.WebView.ReloadCount, stops = Host.WebView.StopCount;
            Host.Tap(offline.FindByName<Label>("Label_Reload"));
            // Reload makes exactly one stop call and one reload call on the web view.
            Assert.Equal((reloads + 1, stops + 1), (Host.WebView.ReloadCount, Host.WebView.StopCount));
            Connectivity.HostSetNetworkAccess(NetworkAccess.Internet);
            Closed();
        }

        [Fact]
        public void LowStorageAtStartShowsThePromptThatOpensSettingsAndRetries()
        {
            // 50L << 20 is 52,428,800 bytes, or 50 MiB, of partition size. The prompt's available
            // megabytes are accepted anywhere from 40 to 50.
            StatFs.HostPartitionSize = 50L << 20;
            Launch();
            var prompt = Shown<LowStoragePrompt>();
            // The label's second word is the megabyte count, and the full text must equal the
            // resource format filled with that number.
            var mb = int.Parse(prompt.FindByName<Label>("lblAvailableSpace").Text.Split(' ')[1]);
            Assert.InRange(mb, 40, 50);
            Assert.Equal(string.Format(Helpers.AppResources.Message_Low_Storage_Prompt, mb), prompt.FindByName<Label>("lblAvailableSpace").Text);
            // The back button is overridden while the prompt shows.
            Assert.True(App.OverloadBackButton);
            Host.Tap(prompt.FindByName<Label>("lblMessage"));
            // Tapping the message starts the system settings intent.
            Assert.Equal(Android.Provider.Settings.ActionSettings, Context.StartedIntents.Last().Action);

            Host.Tap(prompt.FindByName<Label>("lblBtn"));
            // A retry while storage is still low shows a new prompt instance. The left side is
            // read before the assignment, so NotSame compares the old prompt with the new one.
            Assert.NotSame(prompt, prompt = Shown<LowStoragePrompt>());
            // Once no partition size is forced, the retry closes the prompt, loads App.InitialUrl
            // and clears all three override flags.
            StatFs.HostPartitionSize = null;
            Host.Tap(prompt.FindByName<Label>("lblBtn"));
            Closed();
            Assert.Equal(App.InitialUrl, Host.LastLoaded);
            Host.Until(() => !(App.OverloadBackButton || App.OverloadDefaultURL || App.IsModalShowing), "the overrides to lift");
        }

        [Fact]
        public void AMissingOrOldWebViewAtStartShowsTheMatchingPromptThatLinksToTheStoreAndRetries()
        {
            // With the system web view removed, the first manufacturer gets no modal and the
            // second gets the unsupported prompt with the install texts.
            PackageManager.HostUninstall("com.android.webview");
            Build.Manufacturer = "HUAWEI";
            Launch();
            Assert.Empty(Navigation.ModalStack);
            Build.Manufacturer = "Google";
            Launch();
            var prompt = Shown<UnsupportedWebviewPrompt>();
            Assert.Equal(("Unable to Open", "Install from Google Play"),
                (prompt.FindByName<Label>("lblTitle").Text, prompt.FindByName<Label>("lnkToWebview").Text));
            Host.Tap(prompt.FindByName<Label>("lnkToWebview"));
            Assert.Equal("market://details?id=com.google.android.apps.chrome", Launcher.OpenedUris.Last().OriginalString);

            // With an old browser version installed, a retry shows the prompt again, this time
            // with the update texts.
            PackageManager.HostInstall("com.android.chrome", "65.0.3325.109");
            Host.Tap(prompt.FindByName<Label>("lblBackToApp"));
            prompt = Shown<UnsupportedWebviewPrompt>();
            Assert.Equal(("Update Chrome", "Upgrade from Google Play"),
                (prompt.FindByName<Label>("lblTitle").Text, prompt.FindByName<Label>("lnkToWebview").Text));
            PackageManager.HostUninstall("com.android.chrome");
            // Reinstalling the system web view at Host's version lets the retry close the prompt
            // and load App.InitialUrl.
            PackageManager.HostInstall("com.android.webview", "120.0.6099.230");
            Host.Tap(prompt.FindByName<Label>("lblBackToApp"));
            Closed();
            Assert.Equal(App.InitialUrl, Host.LastLoaded);
            Host.Until(() => !(App.OverloadBackButton || App.OverloadDefaultURL || App.IsModalShowing), "the overrides to lift");
        }

        // Leaves the device and the app as the other tests expect them, also when a test fails.
        public void Dispose()
        {
            StatFs.HostPartitionSize = null;
            Build.Manufacturer = "Google";
            PackageManager.HostUninstall("com.android.chrome");
            PackageManager.HostInstall("com.android.webview", "120.0.6099.230");
            Connectivity.HostSetNetworkAccess(NetworkAccess.Internet);
            // Turns push back on and clears the override flag that the switch tests set.
            UAirship.Shared().PushManager.UserNotificationsEnabled = true;
            Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit()
                .PutBoolean("notificationsEnabledOverridden", false).Apply();
            while (Navigation.ModalStack.Count > 0) Navigation.PopModalAsync();
            // Clears the flags the prompts set, then Settle waits for the page's header.
            App.OverloadBackButton = App.OverloadDefaultURL = App.IsModalShowing = false;
            Host.Settle();
        }
    }
}
