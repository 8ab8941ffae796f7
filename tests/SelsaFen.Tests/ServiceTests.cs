/*
 * Tests for the Android services the app reaches through the page's JavaScript bridge, the cookie
 * service, file upload, the chrome client, error reporting, platform queries and push. Each test
 * class derives from ServiceTest, whose constructor snapshots the API cookie container, the native
 * cookie string, the Forms Properties and the signed-in flag before a test. Its Dispose writes
 * them all back afterwards, so one test's logins, cookies and property changes do not reach the
 * next. The static helpers read the same shared state: the page WebView, the activity, both cookie
 * stores and the Properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Support.Design.Widget;
using Android.Webkit;
using Android.Widget;
using SelsaFen.Droid;
using SelsaFen.Droid.UIControls;
using SelsaFen.Helpers;
using SelsaFen.Interfaces;
using SelsaFen.Views;
using UrbanAirship;
using Xunit;
using Env = System.Environment;
using Forms = Xamarin.Forms;

namespace SelsaFen.Tests;

// Puts back the cookie stores, the Properties and the signed-in state.
public abstract class ServiceTest : AppTest, IDisposable
{
    /// <summary>
    /// Snapshot taken per test instance: copies of the API cookies, the native cookie header
    /// string, a copy of the Properties and the authenticated flag.
    /// </summary>
    readonly (Cookie[] api, string native, Dictionary<string, object> props, bool signedIn) saved;

    /// <summary>
    /// Each cookie is rebuilt from name, value, path and domain only, so later edits to the
    /// container's own Cookie objects cannot alter the snapshot; other cookie attributes are not
    /// carried over.
    /// </summary>
    protected ServiceTest() => saved = (CookieHelper.GetAllCookies(ApiRequest.MyCookieContainer).Select(c => new Cookie(c.Name, c.Value, c.Path, c.Domain)).ToArray(),
        Native, new Dictionary<string, object>(Props), HybridWebBrowser.AppMenuData.IsAuthenticated);

    /// <summary>
    /// xUnit calls this after each test on the same instance whose constructor took the snapshot.
    /// </summary>
    public void Dispose()
    {
        // The container is replaced rather than cleared, so cookies a test added on any domain are
        // dropped before the saved ones go back.
        ApiRequest.MyCookieContainer = new CookieContainer();
        foreach (var c in saved.api) ApiRequest.MyCookieContainer.Add(c);
        CookieManager.Instance.RemoveAllCookie();
        // The native value has the header form "a=1; b=2", so each pair is set again on the base
        // domain; an empty snapshot yields no pairs because of RemoveEmptyEntries.
        foreach (var pair in saved.native.Split("; ", StringSplitOptions.RemoveEmptyEntries)) CookieManager.Instance.SetCookie(App.BaseCookieDomain, pair);
        Props.Clear();
        foreach (var p in saved.props) Props[p.Key] = p.Value;
        // Saved without awaiting, after Properties already holds the restored values.
        Forms.Application.Current.SavePropertiesAsync();
        HybridWebBrowser.AppMenuData.IsAuthenticated = saved.signedIn;
    }

    protected static ISharedPreferences Prefs => PreferenceManager.GetDefaultSharedPreferences(Application.Context);
    protected static IDictionary<string, object> Props => Forms.Application.Current.Properties;
    protected static T Service<T>() where T : class => Forms.DependencyService.Get<T>();
    protected static WebView Page => Host.WebView;
    /// <summary>
    /// Calls the "jsBridge" interface the way script in the loaded page would.
    /// </summary>
    protected static void Bridge(string method, params object[] args) => Page.CallJavascriptInterface("jsBridge", method, args);
    protected static MainActivity Device => Host.Activity;
    /// <summary>
    /// Gives "" instead of null when the domain has no cookies, so Split in Dispose and the
    /// Contains checks work.
    /// </summary>
    protected static string Native => CookieManager.Instance.GetCookie(App.BaseCookieDomain) ?? "";
    /// <summary>
    /// Reads one cookie by name from the API container for https on the given domain, defaulting to
    /// the base domain; null when it is absent.
    /// </summary>
    protected static string Api(string name, string domain = null) => ApiRequest.MyCookieContainer.GetCookies(new Uri("https://" + (domain ?? App.BaseCookieDomain) + "/"))[name]?.Value;
}

public class PageBridgeTests : ServiceTest
{
    [Fact]
    public void LoginStoresAuthAndCookiesAndOpensTheRedirectSignedIn()
    {
        // The login call below comes from a page outside the test server, so nothing loads and no
        // token is stored.
        Page.LoadUrl("https://parts.example/login"); // a page from elsewhere gets no answer
        Host.Settle();
        Bridge("performAppLogin", "tok-12", "account/x", "sid=s12; shopper=ann");
        Assert.Equal(("https://parts.example/login", false), (Host.LastLoaded, Props.ContainsKey("UserAuthToken")));
        // Once a server page is loaded the same call is accepted.
        Host.Load("shop");
        Bridge("performAppLogin", "tok-12", "account/x", "sid=s12; shopper=ann");
        Host.Settle();
        // The redirect argument is resolved against the server URL.
        Assert.Equal(Host.Server.Url + "account/x", Host.LastLoaded);
        // The token goes to Properties and to an API cookie on the full cookie domain; each pair
        // of the cookie string becomes an API cookie on the base domain.
        Assert.Equal(("tok-12", "tok-12", "s12", "ann"), (Props["UserAuthToken"], Api("UserAuthToken", App.FullCookieDomain), Api("sid"), Api("shopper")));
        Assert.Contains("UserAuthToken=tok-12; sid=s12; shopper=ann", Native);
        Assert.True(HybridWebBrowser.AppMenuData.IsAuthenticated);
    }

    [Fact]
    public void ExternalLinkOpensInACustomTab()
    {
        // The bridge starts an ACTION_VIEW intent carrying the URL unchanged.
        Bridge("openExternalLink", "https://parts.example/a");
        var tab = Context.StartedIntents.Last();
        Assert.Equal((Intent.ActionView, "https://parts.example/a"), (tab.Action, tab.Data.ToString()));
    }
}

public class CookieServiceTests : ServiceTest
{
    static ICookieCollectionService Cookies => Service<ICookieCollectionService>();

    [Fact]
    public void DisplaySetSessionChannelAndCartCookies()
    {
        // These cookies already exist when the app has started: isMobile is "1" and the device id
        // is the build serial.
        Assert.Equal(("1", Build.Serial), (Api("isMobile"), Api("XAPP-DEVICE-ID")));
        Cookies.SetCookie(new Cookie("shopper", "bo"));
        Props["JSESSIONID"] = "J-13";
        Cookies.CreateSessionCookies();
        var channel = UAirship.Shared().PushManager.ChannelId;
        Cookies.CreateChannelCookie(channel);
        Cookies.AddCartCookie("cart-13");
        Assert.Equal(("bo", "J-13", "cart-13"), (Api("shopper"), Api("JSESSIONID"), Api(Constants.Cookies.CartId)));
        // The native string keeps the order in which the cookies were set, and the channel id is
        // stored under UON_GA_CID.
        Assert.Contains("shopper=bo; JSESSIONID=J-13; UON_GA_CID=" + channel, Native);
    }

    [Fact]
    public void SyncMovesCookiesBothWaysToTheCookieDomainAndSessionOnesToProperties()
    {
        // A cookie set only in the WebView store must reach the API container through the sync.
        CookieManager.Instance.SetCookie(App.BaseCookieDomain, "fromPage=p1");
        Cookies.SyncCookiesFromNativeToApi();
        Assert.Equal("p1", Api("fromPage"));

        // One cookie on the full domain and one on the base domain, to show both reach the native
        // store.
        ApiRequest.MyCookieContainer.Add(new Cookie("fromSite", "s1", "/", App.FullCookieDomain));
        ApiRequest.MyCookieContainer.Add(new Cookie("sid", "s14", "/", App.BaseCookieDomain));
        Cookies.SyncCookiesFromApiToNative();
        Assert.Contains("fromSite=s1", Native);
        Assert.Contains("sid=s14", Native);
        // The full-domain cookie ends up on the base domain only, and sid, as a session cookie, is
        // also copied into Properties.
        Assert.Equal(("s1", null, "s14"), (Api("fromSite"), Api("fromSite", App.FullCookieDomain), Props["sid"]));
    }

    [Fact]
    public void TheSignoutRowDropsAuthAndSessionCookiesOfAnyCaseKeepsTheRestAndStaysSignedOut()
    {
        // Logging in from the start page; FinishPageLoad then copies the session cookies into
        // Properties.
        Bridge("performAppLogin", "tok-15", "shop", "sid=s15; JSESSIONID=J-15; shopper=cy");
        Host.Settle();
        Page.FinishPageLoad();
        Assert.Equal(("s15", "J-15"), (Props["sid"], Props["JSESSIONID"]));
        MenuTests.OpenMenu();
        Assert.Equal("Account", MenuTests.Row("Account").Text);
        Forms.Application.Current.Properties["UserFirstName"] = "Cy";
        // The tap goes to the row holding the Signout label, not to the label.
        Host.Tap((Forms.View)MenuTests.Row("Signout").Parent);
        // Signing out ends on the customer-service page, so the test waits for that load before
        // checking the stores.
        Host.Until(() => Host.LastLoaded == Host.Server.Url + "/customerservice", "the signout page");
        Host.Settle();
        // sid and JSESSIONID are removed from both cookie stores while the shopper cookie stays.
        Assert.Equal((null, null, "cy"), (Api("sid"), Api("JSESSIONID"), Api("shopper")));
        Assert.Equal((false, false, true), (Native.Contains("sid="), Native.Contains("JSESSIONID="), Native.Contains("shopper=cy")));
        Assert.False(Props.ContainsKey("sid") || Props.ContainsKey("JSESSIONID") || Props.ContainsKey("UserAuthToken") || HybridWebBrowser.AppMenuData.IsAuthenticated);
        MenuTests.OpenMenu();
        Assert.Equal("Account", MenuTests.Row("Account").Text);
        MenuTests.CloseMenu();
        // Loading a page again after sign-out must not restore the signed-in state.
        Host.Load("shop");
        Assert.False(HybridWebBrowser.AppMenuData.IsAuthenticated);
    }
}

public class FileUploadTests : ServiceTest
{
    /// <summary>
    /// Records whether the page callback ran and with what, so a call with null can be told from no
    /// call.
    /// </summary>
    sealed class PageCallback : Java.Lang.Object, IValueCallback
    {
        public (bool, Java.Lang.Object) Got;
        public void OnReceiveValue(Java.Lang.Object value) => Got = (true, value);
    }

    const string Camera = Android.Manifest.Permission.Camera;
    static readonly int Code = MainActivity.FileChooserResultCode;
    /// <summary>
    /// Counts chooser intents started so far, letting a test compare before and after.
    /// </summary>
    static int Choosers => Context.StartedIntents.Count(i => i.Action == Intent.ActionChooser);
    /// <summary>
    /// Opens the chrome client's file chooser as a page file input would, with no chooser
    /// parameters.
    /// </summary>
    static void ChooseFile(IValueCallback page) => Page.WebChromeClient.OnShowFileChooser(Page, page, null);

    [Fact]
    public void CameraAllowedChooserStartsAndPickOrCancelGoesToThePage()
    {
        // Camera permission is granted only for this test and removed in finally.
        Context.GrantedPermissions.Add(Camera);
        try
        {
            var page = new PageCallback();
            ChooseFile(page);
            var chooser = Context.StartedIntents.Last();
            var pick = (Intent)chooser.GetParcelableExtra(Intent.ExtraIntent);
            // The chooser is started with the file-chooser request code and wraps a GET_CONTENT
            // intent for any type.
            Assert.Equal((Intent.ActionChooser, (int?)Code, Intent.ActionGetContent, "*/*"), (chooser.Action, chooser.RequestCode, pick.Action, pick.Type));
            var photo = Android.Net.Uri.Parse("content://photo/17");
            Device.DeliverActivityResult(Code, Result.Ok, new Intent().SetData(photo));
            // An OK result hands the page a one-element array holding the same Uri object.
            Assert.Same(photo, ((Java.Lang.Object[])page.Got.Item2).Single());

            var cancelled = new PageCallback();
            ChooseFile(cancelled);
            Device.DeliverActivityResult(Code, Result.Canceled, null);
            // A cancelled result still calls back, with null.
            Assert.Equal((true, null), cancelled.Got);
        }
        finally { Context.GrantedPermissions.Remove(Camera); }
    }

    [Fact]
    public void NoCameraAsksThenExplainsInSnackbarAndChoosesOnceAllowed()
    {
        try
        {
            var choosers = Choosers;
            ChooseFile(new PageCallback());
            // Without the permission the first attempt only asks for the camera; denying it starts
            // no chooser.
            Assert.Equal(new[] { Camera }, Device.PendingPermissions);
            Device.AnswerPermissionRequest(false);
            Assert.Equal(choosers, Choosers);

            ChooseFile(new PageCallback());
            var snackbar = Snackbar.Shown.Last();
            // A second attempt shows the snackbar instead of asking again, so no request is
            // pending.
            Assert.Equal(("Camera access is required to use file picker", "OK", null), (snackbar.Text, snackbar.ActionText, Device.PendingPermissions));
            snackbar.PerformAction();
            Device.AnswerPermissionRequest(true);
            // The snackbar action asks again, and granting starts exactly one chooser.
            Assert.Equal(choosers + 1, Choosers);
        }
        finally { Context.GrantedPermissions.Remove(Camera); MainActivity.MUploadMessage = null; }
    }
}

public class ChromeClientTests : ServiceTest
{
    [Fact]
    public void FullScreenVideoTakesWebViewAndAnyOrientationUntilItEnds()
    {
        var video = new VideoView(Device);
        // The custom view's focused child decides the path taken: a VideoView is played directly.
        var frame = new FrameLayout(Device) { FocusedChild = video };
        Page.WebChromeClient.OnShowCustomView(frame, null);
        // The custom view is added as the page's last child and rotation is freed while it shows.
        Assert.Equal((frame, ScreenOrientation.FullSensor), (Page.GetChildAt(Page.ChildCount - 1), Device.RequestedOrientation));
        video.SendPrepared();
        Assert.True(video.IsPlaying);
        // Completion restores portrait and removes the custom view.
        video.SendCompletion();
        Assert.Equal(ScreenOrientation.Portrait, Device.RequestedOrientation);
        Assert.NotSame(frame, Page.GetChildAt(Page.ChildCount - 1));

        // Any other focused child, here a SurfaceView, is handled through script instead of a
        // VideoView listener.
        var surface = new FrameLayout(Device) { FocusedChild = new Android.Views.SurfaceView(Device) };
        Page.WebChromeClient.OnShowCustomView(surface, null);
        // The client loads script that calls back through HTMLOUT when the video ends.
        Assert.Contains("HTMLOUT.EndOfVideoLink()", Host.LastLoaded);
        Page.CallJavascriptInterface("HTMLOUT", "EndOfVideoLink"); // the video's 'ended' event
        Assert.Equal(ScreenOrientation.Portrait, Device.RequestedOrientation);
        Assert.NotSame(surface, Page.GetChildAt(Page.ChildCount - 1));
        Host.Settle();
    }

    [Fact]
    public void NewWindowGetsAConfiguredChildWebViewViaTheTransport()
    {
        var transport = new WebView.WebViewTransport();
        var message = new Message { Obj = transport };
        // Returning true tells the WebView a window was made; the child WebView is passed back in
        // the transport.
        Assert.True(Page.WebChromeClient.OnCreateWindow(Page, false, true, message));
        var child = transport.WebView;
        var last = Page.GetChildAt(Page.ChildCount - 1);
        // The child is also added to the page, so the test takes it off again after checking it is
        // the last child.
        Page.RemoveView(last);
        Assert.Equal((true, child), (message.Sent, last));
        var settings = child.Settings;
        // The child gets script, DOM storage, multiple windows and the app's own client.
        Assert.True(settings.JavaScriptEnabled && settings.DomStorageEnabled && settings.SupportMultipleWindows() && child.WebViewClient is MyWebViewClient);
    }
}

public class ErrorReportingTests : ServiceTest
{
    [Fact]
    public async Task CaughtErrorReachesRollbarWhichAnswersUuidEmptyWithNoServer()
    {
        // Only reports that arrive after this count are examined.
        var items = Host.Server.RollbarItems.Count;
        // A null URL makes the bridge call throw ArgumentNullException, which is caught and sent
        // to the report endpoint with the access token.
        Bridge("openExternalLink", (object)null);
        Host.Until(() => Host.Server.RollbarItems.Skip(items).Any(i => i.Contains("ArgumentNullException") && i.Contains(RollbarHelper.AccessToken)), "a report");
        // With the test server answering, the send returns a non-empty uuid.
        Assert.NotEqual(Guid.Empty, await new InvalidOperationException().SendRollbarData());
        // Pointing the endpoint at a local address the test server does not listen on makes the
        // send fail, which yields Guid.Empty instead of an exception.
        Env.SetEnvironmentVariable(RollbarHelper.EndPointSetting, "http://127.0.0.1:9/");
        try { Assert.Equal(Guid.Empty, await new InvalidOperationException().SendRollbarData()); }
        finally { Env.SetEnvironmentVariable(RollbarHelper.EndPointSetting, Host.Server.Url); }
    }
}

public class PlatformServiceTests : ServiceTest
{
    static IPlatformService Platform => Service<IPlatformService>();

    [Fact]
    public void VersionCodeBuildFromManifestAndDeviceIdFromDevice()
    {
        // Version name, version code and build all come from the manifest; the build is the code
        // as a string.
        Assert.Equal(("2.1.6", 216, "216"), (Platform.GetVersion(), Platform.GetVersionCode(), Platform.GetBuild()));
        (Build.Serial, var serial) = ("R58M40", Build.Serial);
        try { Assert.Equal("R58M40", Platform.GetUniqueDeviceId()); }
        finally { Build.Serial = serial; }
        Assert.Equal("", Platform.GetUniqueDeviceId()); // Android 10 keeps the serial from the app: no id, not "unknown"
    }

    /// <summary>
    /// The cases show the cache is cleared only when the site's minimum is not above the app's own
    /// version 2.1.6 and the cache was never cleared or was last cleared below that minimum: 2.0
    /// last and 2.1 minimum clear, 2.0 and 2.0 do not.
    /// </summary>
    [Theory]
    [InlineData(null, "2.1.6", true)] // never cleared
    [InlineData(null, "2.2", false)]
    [InlineData("2.0", "2.1", true)] // cleared on an older version
    [InlineData("2.0", "2.0", false)]
    [InlineData("3.0", "3.5", false)] // reverted from a newer version
    public void CacheClearedAgainstTheSitesMinimumVersion(string lastCleared, string minimum, bool clear)
    {
        // The "version" preference holds the version the cache was last cleared at; null means
        // never.
        Prefs.Edit().PutString("version", lastCleared).Apply();
        // The value is quoted so the site file holds a JSON string.
        Host.SetSiteJson("selsafenAppCacheLastClearedVersion", $"'{minimum}'");
        try { Assert.Equal(clear, Platform.ShouldClearAppCache()); }
        finally { Prefs.Edit().PutString("version", null).Apply(); File.Delete(Host.SiteFolder + "/selsafenAppCacheLastClearedVersion"); }
    }

    [Fact]
    public void ClearCacheDeletesAppDataButWebViewCacheLibAndKeepsVersion()
    {
        // The app data directory is the parent of the cache directory.
        var data = Path.GetDirectoryName(Application.Context.CacheDir.Path);
        // Directories that exist before the test, which the cleanup must leave alone.
        var had = Directory.GetDirectories(data);
        string[] gone = { "files/notes.txt", "databases/shop.db" }, kept = { "app_webview/Cookies", "cache/page.tmp", "lib/libshop.so" };
        foreach (var f in gone.Concat(kept).Select(f => Path.Combine(data, f)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllText(f, "x");
        }
        try
        {
            Platform.ClearAppCache();
            // Where keeps the Concat order, so only the webview, cache and lib files may survive.
            Assert.Equal(kept, gone.Concat(kept).Where(f => File.Exists(Path.Combine(data, f))));
            Platform.SetVersionOfCacheLastCleared();
            // Recording the clear stores the current app version, read back as a Version.
            Assert.Equal(new Version(Platform.GetVersion()), Platform.GetVersionOfCacheLastCleared());
        }
        finally
        {
            // The cache file is deleted by name, since its directory may predate the test and so
            // escape the next step.
            File.Delete(Path.Combine(data, kept[1]));
            foreach (var d in Directory.GetDirectories(data).Except(had)) Directory.Delete(d, true);
            Prefs.Edit().PutString("version", null).Apply();
        }
    }

    [Fact]
    public void IpAddressMenuHeaderHeightAndScrollToOpenedSubMenu()
    {
        Assert.True(IPAddress.TryParse(Service<INetworkService>().GetIpAddress(), out _));
        Assert.Equal(50, Host.Control<Forms.StackLayout>("rightStack").HeightRequest);
        var rows = Host.Control<Forms.StackLayout>("leftStack").Children;
        var scroll = (Forms.ScrollView)Host.Control<Forms.ContentView>("menuOverlay").Content;
        Forms.Label Label(string text) => rows.OfType<Forms.StackLayout>().SelectMany(r => r.Children).OfType<Forms.Label>().First(l => l.Text == text);
        var header = Label("Shop By Brand");
        var row = header.Parent as Forms.View;
        var brands = rows[rows.IndexOf(row) + 1];
        Host.Tap(Host.Control<Forms.Image>("menuButtonIcon"));
        Host.Tap(row);
        // Opening the brand submenu scrolls so it sits just below its header plus 10: with brands
        // at Y 400 and a 40-high header the scroll must reach 350.
        Host.Until(() => brands.Y > 0 && scroll.ScrollY == brands.Y - (header.Height + 10), "the scroll");
        Host.Tap(row);
        Host.Until(() => !brands.IsVisible, "brands closed");
        Host.Tap(Label("Close"));
        // Puts the menu scroll back at the top for later tests.
        scroll.ScrollToAsync(0, 0, false);
    }
}

public class PushTests : ServiceTest
{
    [Fact]
    public void InboxUnreadCountChannelNotificationsToggleAndOverride()
    {
        var push = Service<IUrbanAirshipService>();
        var airship = UAirship.Shared();
        push.ShowInbox();
        // ShowInbox starts the Urban Airship rich-push inbox intent.
        Assert.Equal("com.urbanairship.VIEW_RICH_PUSH_INBOX", Context.StartedIntents.Last().Action);
        airship.Inbox.UnreadCount = 3;
        Assert.Equal((3, airship.PushManager.ChannelId), (push.GetUnreadMessageCount(), push.GetCurrentChannel()));
        airship.Inbox.UnreadCount = 0;
        // Turning notifications off or on sets both the service's answer and the push manager's
        // user setting.
        push.ToggleNotificationsEnabled(false);
        Assert.False(push.NotificationsEnabled() || airship.PushManager.UserNotificationsEnabled);
        push.ToggleNotificationsEnabled(true);
        Assert.True(push.NotificationsEnabled() && airship.PushManager.UserNotificationsEnabled);
        Prefs.Edit().PutBoolean("notificationsEnabledOverridden", false).Apply(); // opening Settings overrides too
        Assert.False(push.NotificationsOverridden());
        // Overriding sets the preference flag, which finally resets.
        push.OverrideNotificationsEnabled();
        try { Assert.True(push.NotificationsOverridden()); }
        finally { Prefs.Edit().PutBoolean("notificationsEnabledOverridden", false).Apply(); }
    }
}
