/*
 * Sets up the app at start-up: the constructor builds the XAML, enables push notifications unless
 * they are overridden, records the assembly that holds embedded resources, installs one shared
 * HybridWebBrowser as the main page and starts tracking network state. Static members hold the
 * site address, cookie and path lists and route strings used elsewhere. Every set of AppOffline
 * runs CheckConnection, which shows, resets or removes the AppOffline modal over the main page, so
 * the main page has to exist first. Incoming app links are rewritten by GetDeepLinkUrl and handed
 * to the web browser service. Exceptions in these paths go to RollbarHelper.SendRollbarData
 * instead of propagating.
 */
using SelsaFen.Views;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using SelsaFen.Interfaces;
using UrbanAirship;
using System.Net.Http.Headers;
using System.Net.Sockets;
using SelsaFen.Helpers;
using Plugin.DeviceInfo;
using Rollbar;

namespace SelsaFen
{
    public partial class App : Application
    {
        /// <summary>
        /// Backing field for AppOffline; the shown code writes it only through that property, so
        /// each change also runs CheckConnection.
        /// </summary>
        private static bool IsAppOffline;

        private static string _ResourcePrefix;

        private static Assembly  assembly;

        public App()
        {
            // One try block covers every step, so an exception at any point skips all later steps,
            // including setting the main page and subscribing to connectivity changes.
            try
            {
                InitializeComponent();

                _ResourcePrefix = "Resources."; //Globally used to get resources

                // The push flag is turned on only when the platform service reports that
                // notifications are not overridden; a null service throws here and lands in the
                // catch.
                if (DependencyService.Get<IUrbanAirshipService>().NotificationsOverridden() == false)
                {
                    UAirship.Shared().PushManager.UserNotificationsEnabled = true;
                }

                //This sets up the assembly for all of our embedded files (xaml)

                Assembly = typeof(SelsaFen.Views.HybridWebBrowser).GetTypeInfo().Assembly;            

                // Must run before AppOffline is first assigned below, because CheckConnection
                // reads MainPage.Navigation; with no main page it would throw and only be
                // reported.
                SetMainPage();

                // Any network state other than full internet access, including local-only or
                // constrained access, counts as offline.
                Connectivity.ConnectivityChanged += (sender, e) => AppOffline = e.NetworkAccess != NetworkAccess.Internet;
                // Sets the starting state once, since the event above only fires on later changes;
                // if the device starts offline, this pushes the offline modal right away.
                AppOffline = Connectivity.NetworkAccess != NetworkAccess.Internet;
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }
        }

        /// <summary>
        /// Set to "Resources." by the constructor and read elsewhere as the prefix for resource
        /// names; it is null until the constructor runs.
        /// </summary>
        public static string ResourcePrefix
        {
            get
            {
                return _ResourcePrefix;
            }
            set
            {
                _ResourcePrefix = value;
            }
        }

        /// <summary>
        /// Set by the constructor to the assembly that defines HybridWebBrowser, so resource
        /// lookups depend on that type staying in the same assembly.
        /// </summary>
        public static Assembly Assembly
        {
            get
            {
                return assembly;
            }
            set
            {
                assembly = value;
            }
        } 

        /// <summary>
        /// Both stopwatches are created stopped; nothing in this class starts or reads them.
        /// </summary>
        public static Stopwatch StartupStopwatch { get; set; } = new Stopwatch();
        public static Stopwatch WebBrowserLoadStopwatch { get; set; } = new Stopwatch();

        public static bool AppOffline
        {
            get { return IsAppOffline; }
            // CheckConnection runs on every assignment, even when the value is unchanged, so
            // setting true twice resets the open offline page.
            set
            {
                IsAppOffline = value;
                CheckConnection();
            }
        }

        public static bool DoAnimations { get; set; } = true;

        public static int ScreenWidth { get; set; }
        public static int ScreenHeight { get; set; }

        /// <summary>
        /// Always equal to BaseUrl, so it also follows the environment setting.
        /// </summary>
        public static string InitialUrl
        {
            get
            {
                return BaseUrl;
            }
        }

        public static string BaseUrl
        {
            // Reads the environment variable on every access and uses the fixed site address only
            // when the variable is unset (null), so a change at run time affects later reads.
            get
            {
                return Environment.GetEnvironmentVariable(SiteUrlSetting) ?? "https://melbelia.passport.sylelia.com/";
            }
        }

        /// <summary>
        /// A public, settable list that callers can replace or edit at run time; some entries end
        /// with a slash and some do not, so matching is sensitive to the exact form.
        /// </summary>
        public static List<string> AllowedCookiesDomainList { get; set; } = new List<string>() { ("https://melbelia.passport.sylelia.com/"),
                                                                                    ("https://valtador.com"),
                                                                                    ("https://sylelia4web.okta.com"),
                                                                                    ("https://sreplatform.shared.okta.com"),
                                                                                    ("https://melbelia.passport.sylelia.com"),
                                                                                    ("https://melbelia.passport.sylelia.com"),
                                                                                    ("https://sylelia4web.okta.com"),
                                                                                    ("https://auth.okta.com"),
                                                                                    ("https://dashboard.evergent.com"),
                                                                                    ("https://www.melbeliamedia.com"),
                                                                                    ("https://melbelia.passport2.sylelia.com"),
                                                                                    ("https://pilot.melbelia.passport.sylelia.com"),
                                                                                    ("https://s2.passport2.sylelia.com/") };

        public static List<string> SessionCookieNameList { get; set; } = new List<string>() {("JSESSIONID"),
                                                                                ("sid"),
                                                                                ("site"),
                                                                                ("scsxfetcher"),
                                                                                ("LimelightSession"),
                                                                                ("OAID"),
                                                                                ("tipstrlogout"),
                                                                                ("dl"),
                                                                                ("okta_pages_request_context"),
                                                                                ("s_cc")
                                                                                };

        /// <summary>
        /// The same names as SessionCookieNameList except dl and the request-context cookie.
        /// </summary>
        public static List<string> RemoveSessionCookieNameList { get; set; } = new List<string>() {("JSESSIONID"),
                                                                                ("sid"),
                                                                                ("site"),
                                                                                ("scsxfetcher"),
                                                                                ("LimelightSession"),
                                                                                ("OAID"),
                                                                                ("tipstrlogout"),
                                                                                ("s_cc") };                                                                               

        /// <summary>
        /// Each entry is a site path starting with a slash; the admin tournaments entry also begins
        /// with the admin entry before it.
        /// </summary>
        public static List<string> SharePathBlacklist { get; set; } = new List<string>() {("/ft/message_board"),
                                                                            ("/tipstra"),
                                                                            ("/ft/scoreadmin"),
                                                                            ("/ft/scoreeventndslegacy"),
                                                                            ("/pga/profile"),
                                                                            ("/ft/admin"),
                                                                            ("/ft/post"),
                                                                            ("/tipstrenfra"),
                                                                            ("/wwt/leaderboard"),
                                                                            ("/ft/memberpick"),
                                                                            ("/ft/admin/tournaments")
                                                                          };

        /// <summary>
        /// The standard header name and the app's value, kept as a pair.
        /// </summary>
        public static string AppRequestHeaderKey { get; } = "X-Requested-With";

        public static string AppRequestHeaderValue { get; } = "MelbeLia";

        public static string BaseCookieDomain { get; } = "melbeliamedia.com";

        public static string FullCookieDomain { get; } = "melbelia.passport.sylelia.com";

        public static string BaseDomain { get; } = "sylelia.com";

        public static string HelpCenterUrl { get; } = "https://sylelia.zendesk.com/hc/en-us";

        // Setting that points the app at a shop site; the real site otherwise.
        public const string SiteUrlSetting = "SELSAFEN_SITE_URL";

        // Properties keys of the signed-in user (PerformAppLogin stores the first under PreferenceKeys.AuthValue).
        public static string UserAuthTokenKey { get; } = "UserAuthToken";
        public static string UserFirstNameKey { get; } = "UserFirstName";
        public static string CartVolumeCookieKey { get; } = "CartVolume";

        // Site paths: CartWidgetDetails answers the cart count; the routes are lower-case paths the header reacts to.
        public static string CartCountPath { get; } = "apps/cart/count";
        /// <summary>
        /// Most routes start with a slash, but AccountInfoRoute and CartCountPath do not, so
        /// comparisons or joins must allow for the difference.
        /// </summary>
        public static string LogInRoute { get; } = "/login";
        public static string AccountRoute { get; } = "/account";
        public static string AccountInfoRoute { get; } = "account/info";
        public static string PayMethodsRoute { get; } = "/account/paymethods";
        public static string Cart { get; } = "/cart";
        public static string EmptyCartRoute { get; } = "/cart/empty";
        public static string BillDetail { get; } = "/billdetail";
        public static string ServiceOrder { get; } = "/serviceorder";
        public static string NewServiceRoute { get; } = "/service/new";
        public static string CustomerServiceRoute { get; } = "/customerservice";


        /// <summary>
        /// Created once when the class's statics are initialized and shared for the life of the
        /// process; SetMainPage installs this same instance each time.
        /// </summary>
        static public HybridWebBrowser HybridWebBrowser { get; } = new HybridWebBrowser();

        public static void SetMainPage()
        {
            try
            {
                // The cast is to Page; if HybridWebBrowser were not a Page, MainPage would be set
                // to null rather than throwing.
                Xamarin.Forms.Application.Current.MainPage = HybridWebBrowser as Xamarin.Forms.Page;
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }
        }

        /// <summary>
        /// Set to true by OnAppLinkRequestReceived before an app link is loaded; never cleared in
        /// this class.
        /// </summary>
        public static bool OverloadDefaultURL { get; set; } = false;

        public static bool OverloadBackButton { get; set; } = false;

        public static bool IsModalShowing { get; set; } = false;

        public static bool IsRedirectingWith302 { get; set; } = false;

        public static bool SavedCookiesOnSleep { get; set; }

        /// <summary>
        /// async void, so callers cannot await it; the catch keeps failures such as a null MainPage
        /// from escaping.
        /// </summary>
        public async static void CheckConnection()
        {
            try
            {
                // A new page is built on each call but used only in the push branch.
                AppOffline offlinePage = new AppOffline();

                // Three cases: offline with no offline modal on top pushes one; offline again with
                // one on top resets it; online with one on top pops it. Online with no offline
                // modal on top does nothing.
                if (AppOffline && !(App.Current.MainPage.Navigation.ModalStack.LastOrDefault() is AppOffline))
                {
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(offlinePage);
                }
                else if (AppOffline == true)
                {
                    ((AppOffline)Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Last()).Reset();
                }
                else if (AppOffline == false && App.Current.MainPage.Navigation.ModalStack.LastOrDefault() is AppOffline)
                {
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }
        }

        /// <summary>
        /// Returns the trimmed input rewritten by the first matching branch only; for example, a
        /// link on the main site host with path shop/item becomes Constants.DeepLinkScheme followed
        /// by shop/item. A null uri becomes the main site address, which the first branch turns
        /// into the bare scheme.
        /// </summary>
        public static string GetDeepLinkUrl(Uri uri)
        {
            string url = string.Empty;

            try
            {
                url = uri == null ? "https://melbelia.passport.sylelia.com/" : uri.OriginalString.Trim();

                // Replace changes only the exact text given, so an input that passes a looser test
                // (such as the pilot host over plain http) comes out unchanged.
                if (url.Contains("https://melbelia.passport.sylelia.com/"))
                {
                    url = url.Replace("https://melbelia.passport.sylelia.com/", Constants.DeepLinkScheme);
                }
                else if (url.Contains("https://melbelia.passport2.sylelia.com/"))
                {
                    url = url.Replace("https://melbelia.passport2.sylelia.com/", Constants.DeepLinkScheme);
                }
                else if (url.Contains("pilot.melbelia.passport.sylelia.com"))
                {
                    url = url.Replace("https://pilot.melbelia.passport.sylelia.com/", Constants.DeepLinkScheme);
                }
                else if (url.Contains("http://apps.melbelia.passport.sylelia.com"))
                {
                    url = url.Replace("http://apps.melbelia.passport.sylelia.com/", Constants.DeepLinkScheme);
                }
                else if (url.Contains("https://appsdev.melbelia.passport.sylelia.com/"))
                {
                    url = url.Replace("https://appsdev.melbelia.passport.sylelia.com/", Constants.DeepLinkScheme);
                }
                else if (url.Contains("melbelia://melbelia.passport.sylelia.com/"))
                {
                    url = url.Replace("melbelia://melbelia.passport.sylelia.com/", Constants.DeepLinkScheme);
                }
                else if (url.Contains("link.melbelia.example"))
                {
                    url = url.Replace("https://link.melbelia.example/", Constants.DeepLinkScheme);
                }
                else if (url.Contains("https://s2.passport2.sylelia.com/"))
                {
                    // Keeps only the query, which includes its leading "?" when present, so a link
                    // with no query becomes the bare custom scheme.
                    url = $"melbelia://{uri?.Query}";
                }
                else if (url.Contains("sylelia://") && !url.Contains("?redirect_uri="))
                {
                    // Links using the sylelia scheme are turned into https links on the s2 host,
                    // unless they carry a redirect_uri query.
                    url = url.Replace("sylelia://", "https://s2.passport2.sylelia.com/");
                }
                else if (uri?.AbsolutePath == "/" && !uri.Host.StartsWith("sylelia"))
                {
                    url = Constants.DeepLinkScheme;
                }
            }

            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }

            // On an exception the value returned is whatever url held at that point, usually the
            // trimmed original.
            return url;
        }

        protected async override void OnAppLinkRequestReceived(Uri uri)
        {
            try
            {
                // A null link is ignored and the current page keeps loading.
                if (uri != null)
                {
                    App.OverloadDefaultURL = true;
                    string url = GetDeepLinkUrl(uri);

                    // The short waits keep the stop and the new load as separate steps, so the new
                    // address is set only after the stop has been issued.
                    await Task.Delay(50);
                    //Don't call stop unless you mean it...Call this precisly when ready
                    DependencyService.Get<IWebBrowserService>().StopLoading();

                    await Task.Delay(50);
                    DependencyService.Get<IWebBrowserService>().SetUrl(url);
                }
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }
        }
    }
}
