/*
 * Renders the Xamarin.Forms HybridWebView on Android using a single Android WebView kept in a
 * static field and shared by every renderer instance. The first OnElementChanged call creates and
 * configures that view, attaches the chrome and page clients, and hooks the activity back button;
 * later calls reuse the same view. Page start and finish events from the client are routed through
 * the static currentRenderer, so they reach whichever renderer most recently received a new
 * element. Each new element gets its own JSBridge, whose events are passed on to the element or to
 * App.HybridWebBrowser. The static helpers act on the shared view and report unexpected exceptions
 * to Rollbar.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using SelsaFen.Droid.UIControls;
using SelsaFen.Enums;
using SelsaFen.Helpers;
using SelsaFen.Interfaces;
using SelsaFen.Models;
using SelsaFen.UIControls;
using Plugin.DeviceInfo;
using Rollbar;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using HybridWebView = SelsaFen.UIControls.HybridWebView;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]

namespace SelsaFen.Droid.UIControls
{
    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, WebView>
    {
        /// <summary>
        /// Created once in OnElementChanged and never reset in this class, so every later renderer
        /// shows the same view, with the same history and settings.
        /// </summary>
        static WebView webViewInstance;
        static HybridWebViewRenderer currentRenderer; // the renderer of the newest element: the one page events go to

		[Obsolete("This constructor is obsolete as of version 2.5. Please use EntryRenderer(Context) instead.")]
		public HybridWebViewRenderer() {
        }

        public HybridWebViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Public so other code can drive the shared view; it stays null until a renderer's
        /// OnElementChanged has run.
        /// </summary>
        public static WebView MyWebViewInstance { get => webViewInstance; set => webViewInstance = value; }

        // The page the web view started last, whose script the JavaScript bridge answers.
        internal static Uri PageUrl { get; private set; }

        /// <summary>
        /// Does nothing while no view exists yet; a disposed view is ignored silently, and any
        /// other failure goes to Rollbar.
        /// </summary>
        public static void NavigateToUrl(string url)
        {
            try
            {
                MyWebViewInstance?.LoadUrl(url);
            }
            catch (ObjectDisposedException)
            {
                // Don't handle it
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }
        }

        /// <summary>
        /// The cookie settings are posted to MainActivity's UI thread. If that activity instance is
        /// null, nothing is queued and cookies stay as they were.
        /// </summary>
        public static void AllowCookies()
        {
            try
            {
                if (MainActivity.Instance != null)
                {
		            MainActivity.Instance.RunOnUiThread (() =>
		            {
                        // The view is read when the posted action runs, not when it is queued, so
                        // a view created in between is still covered.
                        WebView webView = MyWebViewInstance;
                        if (webView != null)
                        {
                            CookieManager.Instance?.SetAcceptCookie(true);
                            CookieManager.Instance?.SetAcceptThirdPartyCookies(MyWebViewInstance, true);
                        }
					});
                }               
            }
            catch (ObjectDisposedException)
            {
                // Don't handle it
            }
            catch (Exception ex)
            {
		        RollbarHelper.SendRollbarData(ex);
            }
        }

        /// <summary>
        /// Unlike the other helpers there is no null check, so calling this before the view exists
        /// raises an exception that is caught and reported.
        /// </summary>
        public static void Reload()
        {
            try
            {
                MyWebViewInstance.Reload();
            }
			catch (Exception ex)
			{
                RollbarHelper.SendRollbarData(ex);
            }
        }

        public static void StopLoading()
        {
            try
            {
                MyWebViewInstance?.StopLoading();
            }
            catch(ObjectDisposedException)
            {
                // Don't handle it
            }
            catch (Exception ex)
            {
	            RollbarHelper.SendRollbarData(ex);
            }
        }

        /// <summary>
        /// Each time the element changes, this makes sure the shared view exists, runs the support
        /// and storage prompts, and adopts the view as this renderer's control. It then swaps the
        /// JSBridge from the old element to the new one and finally calls the base.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            try
            {
                // Set first, so the client handlers registered below, which read currentRenderer,
                // already point at this renderer.
                if (e.NewElement != null)
                    currentRenderer = this;

				// One-time setup: cookies are created through the cookie service before the view
				// is built.
				if (MyWebViewInstance == null)
                {
                    DependencyService.Get<ICookieCollectionService>().CreateDisplayCookies();
                    DependencyService.Get<ICookieCollectionService>().CreateSessionCookies();

                    MyWebViewInstance = new WebView(Context);

                    var chromeClient = new MyWebChromeClient(MyWebViewInstance);
                    MyWebViewInstance.SetWebChromeClient(chromeClient);
                    // The same chrome client object is also exposed to page script under the name
                    // HTMLOUT.
                    MyWebViewInstance.AddJavascriptInterface(chromeClient, "HTMLOUT");

                    var webViewClient = new MyWebViewClient();
                    // The handlers read currentRenderer when an event fires instead of capturing
                    // this, because the client outlives the renderer that created it.
                    webViewClient.OnPageCompleted += (sender, args) => currentRenderer.OnPageCompleted(sender, args);
					webViewClient.OnPageInit += (sender, args) => currentRenderer.OnPageInit(sender, args);

                    MyWebViewInstance.Settings.JavaScriptEnabled = true;
                    MyWebViewInstance.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                    MyWebViewInstance.Settings.SetPluginState(WebSettings.PluginState.On);
                    MyWebViewInstance.Settings.AllowContentAccess = true;
                    MyWebViewInstance.Settings.MediaPlaybackRequiresUserGesture = false;
                    MyWebViewInstance.Settings.DomStorageEnabled = true;
                    MyWebViewInstance.Settings.AllowFileAccess = true;
                    MyWebViewInstance.Settings.SaveFormData = true;
                    MyWebViewInstance.Settings.SetSupportZoom(false);
                    MyWebViewInstance.Settings.BuiltInZoomControls = false;
                    MyWebViewInstance.Settings.LightTouchEnabled = true;
                    MyWebViewInstance.Settings.EnableSmoothTransition();
                    MyWebViewInstance.Settings.SetSupportMultipleWindows(true);
                    MyWebViewInstance.Settings.CacheMode = CacheModes.Default;

                    var cacheDir = Context.CacheDir.AbsolutePath;
                    
                    MyWebViewInstance.Settings.SetAppCacheEnabled(true);
                    // 500 * 1024 * 1024 = 524,288,000 bytes (500 MiB), which still fits in an int.
                    MyWebViewInstance.Settings.SetAppCacheMaxSize(500 * 1024 * 1024);
                    MyWebViewInstance.Settings.SetAppCachePath(cacheDir);

                    // Performannce
                    MyWebViewInstance.SetLayerType(LayerType.Hardware, null);

                    MyWebViewInstance.SetWebViewClient(webViewClient);

                    // Subscribed only inside the one-time block, so the first renderer's handler
                    // serves back presses for the whole app.
                    FormsAppCompatActivity.BackPressed += BackButtonPressed;
                }

                // Skipped while a modal is already showing and on devices whose manufacturer,
                // lower-cased, is "huawei". When support fails, loading stops and the App flags
                // are set; OverloadDefaultURL then blocks the initial navigation below.
                if (Device.RuntimePlatform == Device.Android && App.IsModalShowing == false && CrossDeviceInfo.Current.Manufacturer.ToLower() != "huawei")
                {
                    var webViewSupport = DependencyService.Get<IPlatformService>().GetWebViewSupport();
                    if (webViewSupport != WebViewSupportEnum.Supported)
                    {
                        DependencyService.Get<IWebBrowserService>().StopLoading();
                        App.OverloadBackButton = true;
                        App.OverloadDefaultURL = true;
                        App.IsModalShowing = true;
                        DependencyService.Get<IPlatformService>().ShowUnsupportedWebviewPrompt(webViewSupport);
                    }
                }

                // Runs whether or not a modal is showing, so both prompts can be triggered in a
                // single call.
                if (DependencyService.Get<IPlatformService>().IsLowStorage())
                {
                    DependencyService.Get<IWebBrowserService>().StopLoading();
                    App.OverloadBackButton = true;
                    App.OverloadDefaultURL = true;
                    App.IsModalShowing = true;
                    DependencyService.Get<IPlatformService>().ShowLowStoragePrompt();
                }

                // Control is null only the first time this renderer attaches; from then on it
                // refers to the shared view.
                if (Control == null)
                {
                    SetNativeControl(MyWebViewInstance);

                    if (App.OverloadDefaultURL == false)
                    {
                        // An application property whose key is "code" in any letter case sends the
                        // first load to the manifest page instead of the start page.
                        if (Xamarin.Forms.Application.Current.Properties?.Any(x => x.Key.ToLowerInvariant() == "code") ?? false)
                        {
                            NavigateToUrl(App.BaseUrl + Constants.Manifest);
                        }
                        else
                        {
                            NavigateToUrl(App.BaseUrl + Constants.StartPage);
                        }
                    }
                }

                // The old bridge is removed by name before a new one is registered under that same
                // name below.
                if (e.OldElement != null)
                {
                    Control.RemoveJavascriptInterface("jsBridge");
                    e.OldElement.Cleanup();
                }

                if (e.NewElement != null)
                {
                    // Each element gets its own bridge, so its events are raised on this
                    // renderer's current Element.
                    var jsBridge = new JSBridge(this);
                    jsBridge.TypeAheadElevated += OnTypeAheadElevated;
                    jsBridge.ForceCartCountUpdate += RefreshCartCount;
                    jsBridge.OpenExternalLinkElevated += OnOpenExternalLinkElevated;
                    jsBridge.PerformAppLoginElevated += OnPerformAppLogin;
                    Control.AddJavascriptInterface(jsBridge, "jsBridge");
                }

                base.OnElementChanged(e);
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }
        }

        /// <summary>
        /// A background thread is started only to post back to the UI thread, where the header is
        /// rebuilt from the browser service's current URL.
        /// </summary>
        void RefreshCartCount()
        {
            try
            {
                var thread = new System.Threading.Thread(() =>
                {
                    MainActivity.Instance.RunOnUiThread(async () =>
                    {
                        await App.HybridWebBrowser.TransformHeader(DependencyService.Get<IWebBrowserService>().GetCurrentUrl());
                    });
                });

                thread.Start();
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }
        }

        void OnTypeAheadElevated(TypeAheadElevatedEventArgs e)
        {
            try
            {
                Element.TypeAheadElevated(new OnTypeAheadElevatedEventArgs()
                {
                    SearchTerm = e.SearchTerm
                });
            }
            catch (Exception ex)
            {
	            RollbarHelper.SendRollbarData(ex);
            }
        }

        void OnOpenExternalLinkElevated(OpenExternalLinkEventArgs e)
        {
            try
            {
                Element.OpenExternalLink(new OnOpenExternalLinkEventArgs()
                {
                    Url = e.Url
                });
            }
            catch (Exception ex)
            {
	            RollbarHelper.SendRollbarData(ex);
            }
        }

        void OnPerformAppLogin(PerformAppLoginEventArgs e)
        {
            try
            {
                App.HybridWebBrowser.PerformAppLogin(e.AuthValue, e.RedirectUrl, e.Cookies);
            }
            catch (Exception ex)
            {
	            RollbarHelper.SendRollbarData(ex);
            }
        }

        /// <summary>
        /// Returns true whether or not GoBack throws.
        /// </summary>
        bool BackButtonPressed(object sender, EventArgs e)
        {
            try
            {
                App.HybridWebBrowser.GoBack(true);
            }
            catch (Exception ex)
            {
	            RollbarHelper.SendRollbarData(ex);
            }

            return true;
        }

        /// <summary>
        /// Records PageUrl, then checks the URL against at most one of three cases, in order,
        /// possibly starting a new load before passing the original args to the element.
        /// </summary>
        void OnPageInit(object sender, OnPageInitEventArgs args)
        {
            try
            {
                PageUrl = args?.Url;
                // && binds tighter than ||, so each side carries its own null check. A URL
                // containing either WikiUrl or Manifest only turns hardware layering back on.
                if (args?.Url != null && args.Url.AbsoluteUri.ToLower().Contains(Constants.WikiUrl) || args?.Url != null && args.Url.AbsoluteUri.ToLower().Contains(Constants.Manifest))
                {
                    MyWebViewInstance.SetLayerType(LayerType.Hardware, null);
                }
                else if (args?.Url != null && args.Url.AbsoluteUri.ToLower().Contains(Constants.PassportHost) && !string.IsNullOrWhiteSpace(args.Url.Query))
                {
                    // For example, a passport URL with query "?x=1" loads DeepLinkScheme followed
                    // by "?x=1"; an empty or blank query skips this case.
                    MyWebViewInstance.LoadUrl($"{Constants.DeepLinkScheme}{args.Url.Query}");
                }
                else if (args?.Url != null && args.Url.AbsolutePath == Constants.TermsUrl && !args.Url.Host.ToLower().Contains(Constants.KnowledgeNet) && !args.Url.PathAndQuery.ToLower().Contains(Constants.UrlCredentialsRehash))
                {
                    MyWebViewInstance.LoadUrl(App.BaseUrl + Constants.Manifest);
                }

                Element.PageInit(args);
            }
            catch (Exception ex)
            {
	            RollbarHelper.SendRollbarData(ex);
            }
        }

        /// <summary>
        /// Forwards the finished page to the element; if no element is attached, the call is
        /// skipped.
        /// </summary>
        void OnPageCompleted(object sender, OnPageCompletedEventArgs e)
        {
            try
            {
                Element?.PageCompleted(e);
            }
            catch (Exception ex)
            {
	            RollbarHelper.SendRollbarData(ex);
            }
        }
    }
}
