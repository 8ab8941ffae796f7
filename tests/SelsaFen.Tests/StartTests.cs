/*
 * Start-up tests: launching shows the hybrid browser with the site's start page, clears the app
 * cache when the site's minimum version asks for it, and opens the manifest page when a code is
 * stored in the Properties.
 */
using System.Linq;
using SelsaFen.UIControls;
using Xamarin.Forms;
using Xunit;

namespace SelsaFen.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void MainActivityShowsTheBrowserWithTheSiteStartPageAndATransformedHeader()
        {
            Assert.Same(Host.Browser, Application.Current.MainPage);
            Assert.Equal(Host.Server.Url + Constants.StartPage, Host.WebView.LoadedUrls.First());
            Assert.True(Host.WebView.Settings.JavaScriptEnabled);
            Assert.Contains("class=\"loader\"", ((HtmlWebViewSource)Host.Control<WebView>("webView").Source).Html);
            // Start-up asks the server for the cart count, sending MelbeLia as the requested-with
            // value.
            Assert.Contains(Host.Server.GetRequests, request => request.PathAndQuery == "/apps/cart/count" && request.RequestedWith == "MelbeLia");
            // The cart count of 2 comes from the server's answer.
            Assert.Equal(2, Views.HybridWebBrowser.CartVolume);
            // The hybrid WebView's layout bounds take 0.78 of the height.
            Assert.Equal(.78, AbsoluteLayout.GetLayoutBounds(Host.Control<HybridWebView>("hybridWebView")).Height);
        }

        [Fact]
        public void AStartClearsTheAppCacheWhenTheSiteAsksThisVersionTo()
        {
            var notes = System.IO.Path.Combine(Android.App.Application.Context.FilesDir.Path, "notes.txt");
            System.IO.File.WriteAllText(notes, "cached");
            // The minimum equals the app version and no clear is recorded, so a new launch must
            // clear.
            Host.SetSiteJson("selsafenAppCacheLastClearedVersion", "'2.1.6'");
            Android.App.Activity.LaunchMainLauncher(typeof(App).Assembly);
            Assert.False(System.IO.File.Exists(notes));
            var platform = DependencyService.Get<Interfaces.IPlatformService>();
            // After the clear the app version is recorded, so the same minimum no longer asks for
            // one.
            Assert.Equal(new System.Version(2, 1, 6), platform.GetVersionOfCacheLastCleared());
            Assert.False(platform.ShouldClearAppCache());
            System.IO.File.Delete(System.IO.Path.Combine(Host.SiteFolder, "selsafenAppCacheLastClearedVersion"));
            Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit().PutString("version", null).Apply();
            Host.Settle();
        }

        [Fact]
        public void AStartWithACodeInThePropertiesOpensTheManifest()
        {
            Host.Settle();
            Application.Current.Properties["code"] = "4711";
            Application.Current.SavePropertiesAsync();
            // With this flag false the launch takes its page from the stored code, here the
            // manifest.
            App.OverloadDefaultURL = false; // as in a new process: an earlier app link no longer holds the page
            Android.App.Activity.LaunchMainLauncher(typeof(App).Assembly);
            Assert.Equal(Host.Server.Url + Constants.Manifest, Host.LastLoaded);
            Application.Current.Properties.Remove("code");
            Application.Current.SavePropertiesAsync();
        }
    }
}
