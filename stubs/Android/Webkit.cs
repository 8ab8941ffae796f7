// Stand-in for Mono.Android's Android.Webkit: a web view that records loads and reports page events, its settings, the JavaScript bridge, a real cookie store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Java.Interop;

namespace Android.Webkit
{
    public enum CacheModes { Default = -1 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public interface IValueCallback { void OnReceiveValue(Java.Lang.Object value); }

    public class WebView : ViewGroup
    {
        readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();
        internal bool acceptThirdPartyCookies;

        public WebView(Context context) : base(context) { }
        public string Url { get; private set; }
        public List<string> LoadedUrls { get; } = new List<string>(); // host: every LoadUrl, in order
        public int ReloadCount { get; private set; } // host
        public int StopCount { get; private set; } // host
        public WebSettings Settings { get; } = new WebSettings();
        public WebViewClient WebViewClient { get; private set; }
        public WebChromeClient WebChromeClient { get; private set; }
        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;
        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;

        /// <summary>
        /// Unlike Android, where the page loads in the background and OnPageStarted arrives later,
        /// this stub only records the URL and calls OnPageStarted at once, before LoadUrl returns.
        /// A javascript: URL runs no script here; it is only recorded.
        /// </summary>
        public void LoadUrl(string url)
        {
            LoadedUrls.Add(url);
            if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase)) return; // runs in the current page, no navigation
            Url = url;
            WebViewClient?.OnPageStarted(this, url, null);
        }

        /// <summary>
        /// Nothing is fetched again here, unlike Android: the reload is counted and OnPageStarted
        /// is raised at once for the current URL, and not at all when nothing has been loaded.
        /// </summary>
        public void Reload()
        {
            ReloadCount++;
            if (Url != null) WebViewClient?.OnPageStarted(this, Url, null);
        }

        /// <summary>
        /// Unlike Android, nothing is cancelled here; the call is only counted.
        /// </summary>
        public void StopLoading() => StopCount++;
        public void FinishPageLoad() => WebViewClient?.OnPageFinished(this, Url); // host: the current page finished loading

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => interfaces[interfaceName] = obj;
        public void RemoveJavascriptInterface(string name) => interfaces.Remove(name);

        // host: the page's script calls window.<name>.<method>(args)
        public object CallJavascriptInterface(string name, string method, params object[] args)
        {
            args ??= new object[] { null };
            if (!interfaces.TryGetValue(name, out var target)) throw new InvalidOperationException($"The page has no JavaScript interface '{name}'.");
            var m = target.GetType().GetMethods().FirstOrDefault(x => x.IsDefined(typeof(JavascriptInterfaceAttribute))
                    && (x.GetCustomAttribute<ExportAttribute>()?.Name == method || x.Name == method) && x.GetParameters().Length == args.Length)
                ?? throw new MissingMethodException(name, method);
            var ps = m.GetParameters();
            var values = args.Select((a, i) => a == null || ps[i].ParameterType.IsInstanceOfType(a) ? a : Convert.ChangeType(a, ps[i].ParameterType, CultureInfo.InvariantCulture)).ToArray();
            return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, values, null);
        }

        public class WebViewTransport : Java.Lang.Object { public WebView WebView { get; set; } }
    }

    public class WebSettings : Java.Lang.Object
    {
        bool supportZoom = true, supportMultipleWindows, smoothTransition;
        PluginState pluginState = PluginState.Off;
        internal WebSettings() { }

        public bool JavaScriptEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool AllowContentAccess { get; set; } = true;
        public bool AllowFileAccess { get; set; } = true;
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public bool DomStorageEnabled { get; set; }
        public bool SaveFormData { get; set; } = true;
        public bool BuiltInZoomControls { get; set; }
        public bool LightTouchEnabled { get; set; }
        public CacheModes CacheMode { get; set; } = CacheModes.Default;
        public bool AppCacheEnabled { get; private set; } // host: value of SetAppCacheEnabled
        public long AppCacheMaxSize { get; private set; } // host
        public string AppCachePath { get; private set; } // host

        public void SetPluginState(PluginState state) => pluginState = state;
        public PluginState GetPluginState() => pluginState;
        public void SetSupportZoom(bool support) => supportZoom = support;
        public bool SupportZoom() => supportZoom;
        public void SetSupportMultipleWindows(bool support) => supportMultipleWindows = support;
        public bool SupportMultipleWindows() => supportMultipleWindows;
        public void SetEnableSmoothTransition(bool enable) => smoothTransition = enable;
        public bool EnableSmoothTransition() => smoothTransition;
        public void SetAppCacheEnabled(bool flag) => AppCacheEnabled = flag;
        public void SetAppCacheMaxSize(long appCacheMaxSize) => AppCacheMaxSize = appCacheMaxSize;
        public void SetAppCachePath(string appCachePath) => AppCachePath = appCachePath;

        public enum PluginState { On = 0, OnDemand = 1, Off = 2 }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg) => false;
        public virtual void OnShowCustomView(View view, ICustomViewCallback callback) { }
        public virtual void OnHideCustomView() { }
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public interface ICustomViewCallback { void OnCustomViewHidden(); }
        public abstract class FileChooserParams : Java.Lang.Object { }
    }

    public class CookieManager : Java.Lang.Object
    {
        sealed class Cookie { public string Name, Value, Domain, Path; public DateTime? Expires; }
        readonly List<Cookie> jar = new List<Cookie>();
        bool acceptCookie = true;
        CookieManager() { }

        public static CookieManager Instance { get; } = new CookieManager();
        public void SetAcceptCookie(bool accept) => acceptCookie = accept;
        public bool AcceptCookie() => acceptCookie;
        public void SetAcceptThirdPartyCookies(WebView webview, bool accept) => webview.acceptThirdPartyCookies = accept;
        public bool AcceptThirdPartyCookies(WebView webview) => webview.acceptThirdPartyCookies;
        public void Flush() { } // the store lives in memory: nothing to write

        // url: a URL or a bare domain; value: "name=value" with optional attributes ($-prefixed ones are ignored).
        public void SetCookie(string url, string value)
        {
            var (host, _) = Split(url);
            Cookie c = null;
            DateTime? expires = null, maxAge = null;
            foreach (var raw in value.Split(';'))
            {
                var part = raw.Trim();
                if (part.Length == 0 || part[0] == '$') continue;
                int eq = part.IndexOf('=');
                string k = eq < 0 ? part : part[..eq].Trim(), v = eq < 0 ? "" : part[(eq + 1)..].Trim();
                if (c == null) { c = new Cookie { Name = k, Value = v, Domain = host, Path = "/" }; continue; }
                switch (k.ToLowerInvariant())
                {
                    case "domain": c.Domain = v.TrimStart('.').ToLowerInvariant(); break;
                    case "path": c.Path = v.StartsWith("/") ? v : "/"; break;
                    case "expires" when DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var e): expires = e; break;
                    case "max-age" when long.TryParse(v, out var s): maxAge = DateTime.UtcNow.AddSeconds(Math.Min(s, 1L << 32)); break;
                }
            }
            if (c == null || !DomainMatches(host, c.Domain)) return;
            c.Expires = maxAge ?? expires;
            lock (jar)
            {
                jar.RemoveAll(x => x.Name == c.Name && x.Domain == c.Domain && x.Path == c.Path);
                if (c.Expires == null || c.Expires > DateTime.UtcNow) jar.Add(c);
            }
        }

        // "a=b; c=d" for the cookies of the URL's host (and path), or null when there are none.
        public string GetCookie(string url)
        {
            var (host, path) = Split(url);
            lock (jar)
            {
                jar.RemoveAll(x => x.Expires <= DateTime.UtcNow);
                var s = string.Join("; ", jar.Where(x => DomainMatches(host, x.Domain) && path.StartsWith(x.Path, StringComparison.Ordinal)).Select(x => x.Name + "=" + x.Value));
                return s.Length == 0 ? null : s;
            }
        }

        public void RemoveAllCookie() { lock (jar) jar.Clear(); }

        static bool DomainMatches(string host, string domain) => host == domain || host.EndsWith("." + domain, StringComparison.Ordinal);

        static (string host, string path) Split(string url)
        {
            url = url.Trim();
            var u = new Uri(url.Contains("://") ? url : "https://" + url.TrimStart('.'));
            return (u.Host.ToLowerInvariant(), u.AbsolutePath);
        }
    }
}
