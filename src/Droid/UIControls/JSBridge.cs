/*
 * Exposes methods that a web page's script can call on the app, and turns each call into a C#
 * event or a call on the renderer's element. Every method first checks that the page now shown
 * comes from the site, and calls from other pages are dropped silently. Subscribers hook the
 * events, and renderer-bound actions go through a weak reference.
 */
using System;
using Android.Webkit;
using Java.Interop;
using SelsaFen.Helpers;
using SelsaFen.Models;

namespace SelsaFen.Droid.UIControls
{
    // The page's script calls these methods through the "jsBridge" JavaScript interface.
    public class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// Held weakly, so the bridge never keeps the renderer alive; once the renderer is
        /// collected, InvokeAction does nothing.
        /// </summary>
        private readonly WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;

        public JSBridge(HybridWebViewRenderer renderer)
        {
            hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(renderer);
        }

        public event Action<TypeAheadElevatedEventArgs> TypeAheadElevated;
        public event Action ForceCartCountUpdate;
        public event Action<OpenExternalLinkEventArgs> OpenExternalLinkElevated;
        public event Action<PerformAppLoginEventArgs> PerformAppLoginElevated;

        // Only the site's own pages may call the app: a page from anywhere else gets no answer.
        static bool FromSite()
        {
            // A missing page URL gives an empty host, which fails the check. The dot matters: with
            // base domain d, host x.d passes but xd does not.
            var host = HybridWebViewRenderer.PageUrl?.Host ?? string.Empty;
            return host == new Uri(App.BaseUrl).Host || host.EndsWith("." + App.BaseDomain);
        }

        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {
            // Errors are sent to Rollbar and swallowed, so none reaches the calling script.
            try
            {
                if (FromSite() && hybridWebViewRenderer.TryGetTarget(out var renderer))
                    renderer.Element?.InvokeAction(data);
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }
        }

        [JavascriptInterface]
        [Export("typeAheadElevated")]
        public void OnTypeAheadElevated(string searchTerm)
        {
            // With no subscriber, the call does nothing.
            if (FromSite()) TypeAheadElevated?.Invoke(new TypeAheadElevatedEventArgs { SearchTerm = searchTerm });
        }

        [JavascriptInterface]
        [Export("forceCartCountUpdate")]
        public void OnForceCartCountUpdate()
        {
            if (FromSite()) ForceCartCountUpdate?.Invoke();
        }

        [JavascriptInterface]
        [Export("openExternalLink")]
        public void OnOpenExternalLink(string url)
        {
            if (FromSite()) OpenExternalLinkElevated?.Invoke(new OpenExternalLinkEventArgs { Url = url });
        }

        [JavascriptInterface]
        [Export("performAppLogin")]
        public void OnPerformAppLogin(string authValue, string redirectUrl, string cookies)
        {
            if (FromSite()) PerformAppLoginElevated?.Invoke(new PerformAppLoginEventArgs { AuthValue = authValue, RedirectUrl = redirectUrl, Cookies = cookies });
        }
    }
}
