using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content.PM;
using SelsaFen.Droid;
using SelsaFen.Droid.UIControls;
using SelsaFen.Helpers;
using SelsaFen.Views;
using Stubs.Server;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SelsaFen.Tests
{
    // The device and the shop site that all tests share: the app starts once through MainActivity, as on a phone.
    public static class Host
    {
        public static readonly string SiteFolder = Directory.CreateTempSubdirectory("selsafen-site").FullName;
        public static readonly StandInServer Server = new StandInServer(SiteFolder);

        static Host()
        {
            Environment.SetEnvironmentVariable(App.SiteUrlSetting, Server.Url);
            Environment.SetEnvironmentVariable(RollbarHelper.EndPointSetting, Server.Url);
            Environment.SetEnvironmentVariable("ANDROID_DATA", Directory.CreateTempSubdirectory("selsafen-data").FullName);
            SetSiteJson("apps/cart/count", "2");
            // SetSiteJson turns the single quotes into double quotes, so this is served as plain
            // JSON.
            SetSiteJson("apps/menu", "{'Brands':[{'DisplayName':'Acme','Url':'brand/acme'},{'DisplayName':'Bolt','Url':'brand/bolt'}],"
                + "'Departments':[{'DisplayName':'Brakes','Url':'department/brakes'}],'MoreWaysToShop':[],'MoreWaysToSave':[]}");
            PackageManager.HostInstall("com.android.webview", "120.0.6099.230");
            Android.App.Activity.LaunchMainLauncher(typeof(App).Assembly);
            // The count of 2 comes from apps/cart/count above, so reaching it shows the start got
            // through to the site.
            Until(() => HybridWebBrowser.CartVolume == 2, "the start to finish");
        }

        /// <summary>
        /// Empty on purpose: calling any member of Host runs the static constructor, so the first
        /// test to call this starts the app.
        /// </summary>
        public static void Start()
        {
        }

        // The running activity (the newest start of the app).
        public static MainActivity Activity => (MainActivity)typeof(MainActivity).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        public static Android.Webkit.WebView WebView => HybridWebViewRenderer.MyWebViewInstance;

        public static HybridWebBrowser Browser => App.HybridWebBrowser;

        public static void SetSiteJson(string path, string json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(SiteFolder, path)));
            // Every single quote becomes a double quote, so a served file can never hold a literal
            // single quote.
            File.WriteAllText(Path.Combine(SiteFolder, path), json.Replace('\'', '"'));
        }

        // Waits for the app's asynchronous work (page loads, site requests, delays) to reach a state, and for the
        // step that reached it to end (there is no UI thread that would run the app's steps one after another).
        public static void Until(Func<bool> condition, string what)
        {
            // Polls every 20 ms and gives up once more than 10000 ms have passed, which is about
            // 10 s.
            for (var waited = 0; !condition(); waited += 20)
            {
                // The server's reported errors are added to the message because they usually
                // explain why the state never came.
                if (waited > 10000) throw new TimeoutException("waited for " + what + "; errors reported: " + string.Join("\n", Server.RollbarItems));
                Thread.Sleep(20);
            }
            // The condition can turn true partway through a step, so this pause lets that step
            // finish.
            Thread.Sleep(30);
        }

        // A page of the site loads in the web view, as when the person follows a link.
        public static void Load(string path)
        {
            WebView.LoadUrl(Server.Url + path);
            Settle();
        }

        // Waits until the header has been transformed for the page in the web view.
        public static void Settle()
        {
            var pendingUrl = typeof(HybridWebBrowser).GetProperty("PendingUrl", BindingFlags.NonPublic | BindingFlags.Static);
            // Gives a load that has just been started time to set a new pending URL, so the check
            // is not passed by the previous page.
            Thread.Sleep(50);
            Until(() => Equals(pendingUrl.GetValue(null), new Uri(WebView.Url)), "the header of " + WebView.Url + " pending " + pendingUrl.GetValue(null) + " loaded " + string.Join(",", WebView.LoadedUrls.TakeLast(5)));
            Thread.Sleep(50);
        }

        public static string LastLoaded => WebView.LoadedUrls.Last();

        // A control of the main page, found by the name the page gives it.
        public static T Control<T>(string name) => (T)typeof(HybridWebBrowser).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Browser);

        /// <summary>
        /// Only the first tap recognizer of the view fires.
        /// </summary>
        public static void Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
    }

    // A test on the started app.
    public abstract class AppTest
    {
        protected AppTest()
        {
            Host.Start();
        }
    }
}
