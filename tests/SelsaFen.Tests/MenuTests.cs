/*
 * Opens the main page's slide-in menu and checks its rows: the greeting for a signed-in user, the
 * brand submenu built from the site's menu data, settings, search and close. The helpers find rows
 * in leftStack by label text and wait for the slide to finish before a test goes on. The brand
 * names come from the apps/menu JSON that Host writes at start.
 */
using System.Linq;
using SelsaFen.UIControls;
using SelsaFen.Views;
using Xamarin.Forms;
using Xunit;

namespace SelsaFen.Tests
{
    public class MenuTests : AppTest
    {
        internal static ContentView Menu => Host.Control<ContentView>("menuOverlay");

        /// <summary>
        /// Returns the first menu label with that exact text and throws if there is none. Section
        /// rows are tapped through their Parent, because Host.Tap uses the tapped view's first tap
        /// recognizer.
        /// </summary>
        internal static MenuLabel Row(string text) => Host.Control<StackLayout>("leftStack").Descendants().OfType<MenuLabel>().First(label => label.Text == text);

        internal static void OpenMenu()
        {
            Host.Tap(Host.Control<Image>("menuButtonIcon"));
            // Waits for visibility and for TranslationX to return to 0, since the menu slides in
            // by animating its offset.
            Host.Until(() => Menu.IsVisible && Menu.TranslationX == 0, "the menu to slide in");
        }

        internal static void CloseMenu() => Host.Tap(Host.Control<StackLayout>("leftStack").Descendants().OfType<Label>().First(label => label.Text == "Close"));

        [Fact]
        public void TheMenuOpensItsSectionsAndTheirPages()
        {
            // A stored token and first name make the menu greet the user by name.
            Application.Current.Properties["UserAuthToken"] = "ticket-2";
            Application.Current.Properties["UserFirstName"] = "Ann";
            OpenMenu();
            Assert.Equal("Hi, Ann", Row("Hi, Ann").Text);
            var brands = (View)Row("Shop By Brand").Parent;
            var rows = Host.Control<StackLayout>("leftStack").Children;
            // The brand submenu is the child right after the Shop By Brand row in leftStack and
            // stays hidden until that row is tapped.
            var subMenu = rows[rows.IndexOf(brands) + 1];
            Host.Tap(brands);
            Host.Until(() => subMenu.IsVisible, "the brands to open");
            // Acme and Bolt, in the order they appear in apps/menu.
            Assert.Equal(new[] { "Acme", "Bolt" }, subMenu.Descendants().OfType<MenuLabel>().Select(label => label.Text));
            Host.Tap(subMenu.Descendants().OfType<MenuLetterLabel>().First(letter => letter.Text == "B"));
            Host.Tap(Row("Bolt"));
            // Choosing a brand loads its Url and closes the menu.
            Host.Until(() => Host.LastLoaded == Host.Server.Url + "brand/bolt" && !Menu.IsVisible, "the brand page with the menu closed");
            // Tapping the section again collapses its submenu.
            Host.Tap(brands);
            Host.Until(() => !subMenu.IsVisible, "the brands to close");
            // Exactly one Settings row exists even while signed in with a submenu opened.
            Assert.Single(rows.OfType<StackLayout>().SelectMany(row => row.Children.OfType<MenuLabel>()), label => label.Text == "Settings");
            // Clears the signed-in state for the tests that follow.
            Application.Current.Properties.Remove("UserAuthToken");
            Application.Current.Properties.Remove("UserFirstName");
        }

        [Fact]
        public void TheSettingsRowOpensSettingsAsAModalThatBackCloses()
        {
            OpenMenu();
            Host.Tap((View)Row("Settings").Parent);
            // Settings opens as a modal on the main page's navigation, the menu closes, and back
            // pops the modal.
            Host.Until(() => Host.Browser.Navigation.ModalStack.LastOrDefault() is SettingsPage && !Menu.IsVisible, "the settings page");
            Host.Activity.OnBackPressed();
            Host.Until(() => Host.Browser.Navigation.ModalStack.Count == 0, "the settings page to close");
        }

        [Fact]
        public void TheSearchRowClosesTheMenuAndOpensSearch()
        {
            Host.Load("brakes");
            OpenMenu();
            Host.Tap((View)Row("Search").Parent);
            // The visible close icon shows that search opened. Tapping it leaves search closed for
            // the next test.
            Host.Until(() => !Menu.IsVisible && Host.Control<Image>("closeIcon").IsVisible, "search with the menu closed");
            Host.Tap(Host.Control<Image>("closeIcon"));
        }

        [Fact]
        public void CloseClosesTheMenu()
        {
            OpenMenu();
            CloseMenu();
            Host.Until(() => !Menu.IsVisible, "the menu to close");
        }
    }
}
