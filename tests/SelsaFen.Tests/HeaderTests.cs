/*
 * Checks how the app lays out its header and web view for each route, forwards signed-in users
 * past the login page, maps incoming links to the app's scheme, walks back through history, moves
 * the web view for the keyboard and re-reads the cart count when the page asks. Layout is read
 * from the web view's absolute-layout bounds, whose height is below 1 whenever the header takes
 * room. Tests that change shared state, such as the auth token or the renderer's element, put it
 * back before they end.
 */
using System;
using System.Linq;
using Android.Content;
using SelsaFen.UIControls;
using SelsaFen.Views;
using Xamarin.Forms;
using Xunit;

namespace SelsaFen.Tests
{
    public class HeaderTests : AppTest
    {
        /// <summary>
        /// The web view's bounds in the main page's absolute layout. Tests compare either the
        /// Height alone or the whole rectangle.
        /// </summary>
        static Rectangle WebViewBounds => AbsoluteLayout.GetLayoutBounds(Host.Control<HybridWebView>("hybridWebView"));

        /// <summary>
        /// Each case gives a path, the web view height after it loads and whether the search entry
        /// shows. Heights are .78 with the search row, .916 with the header alone and 1 for
        /// customerservice.
        /// </summary>
        [Theory]
        [InlineData("brakes", .78, true)]
        [InlineData("cart", .916, false)]
        [InlineData("billdetail/7", .916, false)]
        [InlineData("account", .916, false)]
        [InlineData("customerservice", 1, false)]
        public void APageLoadLaysTheHeaderOutForItsRoute(string path, double webViewHeight, bool searchShown)
        {
            Host.Load(path);
            Assert.Equal(webViewHeight, WebViewBounds.Height);
            Assert.Equal(searchShown, Host.Control<CustomEntry>("searchEntry").IsVisible);
            // The cart icon shows exactly when the height is below 1, so it is hidden on
            // customerservice.
            Assert.Equal(webViewHeight < 1, Host.Control<Image>("cartIcon").IsVisible);
            // The home icon keeps the same bounds on every route.
            Assert.Equal(new Rectangle(.02, .03, .08, .05), AbsoluteLayout.GetLayoutBounds(Host.Control<Image>("homeIcon")));
        }

        [Theory]
        [InlineData("login?returnurl=%2Fbrakes%2Fpads", "brakes/pads")]
        [InlineData("login?returnurl=%2Fbrakes&src=mail", "brakes")]
        [InlineData("login", "")]
        public void TheLoginRouteOfASignedInUserGoesOnToItsTarget(string login, string target)
        {
            // A stored auth token makes the user count as signed in. The login route then loads
            // its decoded returnurl and drops the other query parts: returnurl=%2Fbrakes&src=mail
            // leads to brakes, and login with no returnurl leads to the site root.
            Application.Current.Properties[App.UserAuthTokenKey] = "ticket-1";
            Host.Load(login);
            // Until is used here instead of Settle, because the target loads after the login page.
            Host.Until(() => Host.LastLoaded == Host.Server.Url + target, "the login target");
            // Removes the token so later tests run signed out.
            Application.Current.Properties.Remove(App.UserAuthTokenKey);
            Host.Settle();
        }

        [Fact]
        public void ARendererMadeLaterForANewElementGetsThePageEvents()
        {
            var element = new HybridWebView();
            Uri started = null;
            // The handler records the URL reported by the element's page-start event.
            element.OnPageInit += (sender, e) => started = e.Url;
            // A renderer made now, for a new element, must attach that element's page events.
            new Droid.UIControls.HybridWebViewRenderer(Host.Activity).SetElement(element);
            try
            {
                Host.WebView.LoadUrl(Host.Server.Url + "brakes");
                // A load on the shared web view must raise OnPageInit on the new element.
                Assert.Equal(new Uri(Host.Server.Url + "brakes"), started);
            }
            finally { new Droid.UIControls.HybridWebViewRenderer(Host.Activity).SetElement(Host.Control<HybridWebView>("hybridWebView")); }
            Host.Load("brakes");
        }

        [Fact]
        public void BackWalksTheHistoryAndThenSendsTheAppToTheBackground()
        {
            // Three loads build the history that the back presses then walk in reverse.
            Host.Load("cart/empty");
            Host.Load("brakes");
            Host.Load("brakes/pads");
            Host.Activity.OnBackPressed();
            // Each back press loads the previous page, and Until waits for that load.
            Host.Until(() => Host.LastLoaded == Host.Server.Url + "brakes", "back to brakes");
            Host.Settle();
            Host.Activity.OnBackPressed();
            Host.Until(() => Host.LastLoaded == Host.Server.Url + "cart/empty", "back to the empty cart");
            Host.Settle();
            Host.Activity.OnBackPressed();
            // With no history left, back starts an intent in the home category and does not finish
            // the activity, so the app stays running in the background.
            Assert.Contains("android.intent.category.HOME", Context.StartedIntents.Last().Categories);
            Assert.False(Host.Activity.IsFinishing);
        }

        [Theory]
        [InlineData("https://melbelia.passport.sylelia.com/Brakes?ref=Mail", "melbelia://Brakes?ref=Mail")]
        [InlineData("https://melbelia.passport2.sylelia.com/brakes", "melbelia://brakes")]
        [InlineData("https://pilot.melbelia.passport.sylelia.com/brakes", "melbelia://brakes")]
        [InlineData("http://apps.melbelia.passport.sylelia.com/brakes", "melbelia://brakes")]
        [InlineData("https://appsdev.melbelia.passport.sylelia.com/brakes", "melbelia://brakes")]
        [InlineData("melbelia://melbelia.passport.sylelia.com/brakes", "melbelia://brakes")]
        [InlineData("https://link.melbelia.example/brakes", "melbelia://brakes")]
        [InlineData("https://s2.passport2.sylelia.com/signin?ticket=7", "melbelia://?ticket=7")]
        [InlineData("sylelia://signin", "https://s2.passport2.sylelia.com/signin")]
        [InlineData("sylelia:///signin?redirect_uri=x", "sylelia:///signin?redirect_uri=x")]
        [InlineData("https://example.com/", "melbelia://")]
        [InlineData("https://example.com/brakes", "https://example.com/brakes")]
        public void DeepLinksMapToTheAppsScheme(string link, string expected)
        {
            Assert.Equal(expected, App.GetDeepLinkUrl(new Uri(link)));
        }

        [Fact]
        public void AnAppLinkReachingTheRunningActivityOpensItsPage()
        {
            // Delivers a VIEW intent to the running activity, as the system does for an app link.
            // The page then loads on the site with its path case kept.
            Host.Activity.DeliverNewIntent(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://melbelia.passport.sylelia.com/Brakes/Pads")));
            Host.Until(() => Host.LastLoaded == Host.Server.Url + "Brakes/Pads", "the app link's page");
            Host.Settle();
            // An unknown host's root link leads to the site's start page.
            Host.Activity.DeliverNewIntent(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://example.com/")));
            Host.Until(() => Host.LastLoaded == Host.Server.Url + Constants.StartPage, "the site's start page");
            Host.Settle();
        }

        [Fact]
        public void TheKeyboardMovesTheWebViewAsTheHeaderKindNeeds()
        {
            Host.Load("brakes");
            // On a page with the search row, a keyboard of height 900 gives the bounds (1, .365,
            // 1, .4).
            Host.Activity.ShowKeyboard(900);
            Assert.Equal(new Rectangle(1, .365, 1, .4), WebViewBounds);
            Host.Load("cart");
            // On a header-only page, the same keyboard gives (1, .17, 1, .5).
            Host.Activity.ShowKeyboard(900);
            Assert.Equal(new Rectangle(1, .17, 1, .5), WebViewBounds);
            Host.Activity.HideKeyboard();
            // Hiding the keyboard restores height .916, the cart value in
            // APageLoadLaysTheHeaderOutForItsRoute.
            Assert.Equal(new Rectangle(1, 1, 1, .916), WebViewBounds);
        }

        [Fact]
        public void ThePagesCartCountCallReadsTheCountAgain()
        {
            // Writes 5 as the body of the cart-count request. The page's forceCartCountUpdate call
            // then makes the app fetch the count again.
            Host.SetSiteJson("apps/cart/count", "5");
            Host.WebView.CallJavascriptInterface("jsBridge", "forceCartCountUpdate");
            Host.Until(() => HybridWebBrowser.CartVolume == 5, "the new cart count");
            // Puts back 2, the count Host waits for at start, so other tests see the usual value.
            Host.SetSiteJson("apps/cart/count", "2");
            Host.WebView.CallJavascriptInterface("jsBridge", "forceCartCountUpdate");
            Host.Until(() => HybridWebBrowser.CartVolume == 2, "the cart count back");
        }
    }
}
