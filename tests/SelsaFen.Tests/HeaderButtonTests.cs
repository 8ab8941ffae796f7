/*
 * Drives the header's controls on the running app and checks what each tap or entry does: which
 * page the web view loads, which controls show, what reaches the share sheet and how the
 * notifications switch follows the push settings. Every test goes through the shared Host, which
 * reads the main page's private control fields by name and waits on the app's asynchronous work. A
 * test that loads a page calls Settle before the next step reads the header. Tests end on a state
 * later tests can start from, since they all share one app.
 */
using System.Linq;
using SelsaFen.UIControls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace SelsaFen.Tests
{
    public class HeaderButtonTests : AppTest
    {
        /// <summary>
        /// True only when every named control is visible. Each name must be a field of the main
        /// page, because Control reads that field by reflection.
        /// </summary>
        static bool Shown(params string[] names) => names.All(name => Host.Control<View>(name).IsVisible);

        /// <summary>
        /// The four controls of the open search row. Tests pass them to Shown to check that the row
        /// is open.
        /// </summary>
        static readonly string[] SearchRow = { "searchEntry", "clearIcon", "closeIcon", "searchHintLabel" };

        [Fact]
        public void SearchLoadsItsPageOnceOnReturnAndKeepsTheSearchRowUntilClosed()
        {
            Host.Load("department/tyres");
            Host.Tap(Host.Control<Image>("searchIcon"));
            var entry = Host.Control<CustomEntry>("searchEntry");
            // The count is taken before typing, so the asserts below measure only the loads that
            // the entry causes.
            var loads = Host.WebView.LoadedUrls.Count;
            entry.Text = "b";
            // Typing alone loads nothing, and completing an entry of only spaces must not load
            // either, so the count stays at loads.
            entry.Text = "   ";
            entry.SendCompleted();
            Assert.Equal(loads, Host.WebView.LoadedUrls.Count);
            entry.Text = "disc & pad";
            entry.SendCompleted();
            // Exactly one load, with the space and the ampersand percent-encoded in the path:
            // "disc & pad" becomes disc%20%26%20pad.
            Assert.Equal((loads + 1, Host.Server.Url + "/search/disc%20%26%20pad"), (Host.WebView.LoadedUrls.Count, Host.LastLoaded));
            // Waits for the search page's header before its visibility is read.
            Host.Settle();
            Assert.True(Shown(SearchRow));
            Host.Tap(Host.Control<Image>("clearIcon"));
            // Clear empties the text but leaves the row open, and only close hides it.
            Assert.Equal("", entry.Text);
            Host.Tap(Host.Control<Image>("closeIcon"));
            Assert.True(Shown("helpIcon", "searchEntry", "settingsSwitch") && !Shown("closeIcon"));
        }

        [Fact]
        public void ThePagesTypeAheadSearchesItsTermAndSearchStaysOpenOnOtherPages()
        {
            Host.Load("brakes");
            var loads = Host.WebView.LoadedUrls.Count;
            // Calls the bridge method the way the site's script would, with the term as its
            // argument. The app then fills the entry and loads that term's search page.
            Host.WebView.CallJavascriptInterface("jsBridge", "typeAheadElevated", "rotors");
            Assert.Equal("rotors", Host.Control<CustomEntry>("searchEntry").Text);
            Assert.Equal((loads + 1, Host.Server.Url + "/search/rotors"), (Host.WebView.LoadedUrls.Count, Host.LastLoaded));
            Host.Settle();
            // After a search, the row stays open on the next page that loads.
            Host.Load("cart");
            Assert.True(Shown(SearchRow));
            Host.Tap(Host.Control<Label>("searchHintLabel"));
            // Tapping the hint label closes the row and brings back the help icon.
            Assert.True(Shown("helpIcon") && !Shown("searchHintLabel") && !Shown("searchEntry"));
            // The search icon toggles the row: the first tap opens it and the second closes it.
            Host.Tap(Host.Control<Image>("searchIcon"));
            Assert.True(Shown(SearchRow));
            Host.Tap(Host.Control<Image>("searchIcon"));
            Assert.True(Shown("helpIcon") && !Shown("searchEntry"));
        }

        [Fact]
        public void ShareSendsTheCurrentPageToTheShareSheetOffTheBlacklist()
        {
            Host.Load("Brakes/Pads");
            Assert.True(Host.Control<Image>("shareIcon").IsVisible);
            Host.Tap(Host.Control<Image>("shareIcon"));
            // The shared text is "Here: " followed by the page URL, with the path's capitals kept
            // as loaded.
            Assert.Equal("Here: " + Host.Server.Url + "Brakes/Pads", Share.Requests.Last().Text);
            // On this path the share icon is hidden.
            Host.Load("ft/admin");
            Assert.False(Host.Control<Image>("shareIcon").IsVisible);
        }

        /// <summary>
        /// Each case taps one header control and expects the site URL plus its path. The home
        /// icon's path is empty, so it loads the site root.
        /// </summary>
        [Theory]
        [InlineData("homeIcon", "")]
        [InlineData("accountIcon", "account")]
        [InlineData("cartIcon", "cart")]
        [InlineData("secondMenuLabel", "/TouchOffSale/TechnologyDeals/DEALTECH/2771?navpath=EAF_PC_DPTMNU_TECHNOLOGY")]
        [InlineData("thirdMenuLabel", "/orderandreturns")]
        public void HeaderButtonsOpenTheirPages(string button, string path)
        {
            Host.Tap(Host.Control<View>(button));
            Assert.Equal(Host.Server.Url + path, Host.LastLoaded);
            Host.Settle();
        }

        [Fact]
        public void HelpOpensTheHelpCenter()
        {
            Host.Tap(Host.Control<Image>("helpIcon"));
            // Help loads App.HelpCenterUrl rather than a site path.
            Assert.Equal(App.HelpCenterUrl, Host.LastLoaded);
            Host.Settle();
            Host.Load("brakes"); // back on the site, whose pages the bridge answers
        }

        [Fact]
        public void TheHeaderSwitchTogglesNotifications()
        {
            var content = (Android.Views.ViewGroup)Host.Activity.FindViewById(Android.Resource.Id.Content);
            // Takes the last switch renderer among the children of the activity's content view and
            // drives its native control directly.
            var renderer = Enumerable.Range(0, content.ChildCount).Select(content.GetChildAt).OfType<Droid.UIControls.CustomSwitchRender>().Last();
            var control = renderer.Control;
            var enabled = UrbanAirship.UAirship.Shared().PushManager.UserNotificationsEnabled;
            // The native switch starts in the push manager's current state.
            Assert.Equal(enabled, control.Checked);
            // Flipping the native control changes push notifications and the Forms switch to
            // match.
            control.Checked = !enabled;
            Assert.Equal(!enabled, UrbanAirship.UAirship.Shared().PushManager.UserNotificationsEnabled);
            Assert.Equal(!enabled, Host.Control<CustomSwitch>("settingsSwitch").IsToggled);
            var preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            // The change is also recorded in default shared preferences as a user override.
            Assert.True(preferences.GetBoolean("notificationsEnabledOverridden", false));
            // Restores the switch and clears the override so later tests start from the same push
            // state.
            control.Checked = enabled;
            preferences.Edit().PutBoolean("notificationsEnabledOverridden", false).Apply();
        }
    }
}
