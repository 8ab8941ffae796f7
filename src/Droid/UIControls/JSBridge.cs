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
        private readonly WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;

        public JSBridge(HybridWebViewRenderer renderer)
        {
            hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(renderer);
        }

        public event Action<TypeAheadElevatedEventArgs> TypeAheadElevated;
        public event Action ForceCartCountUpdate;
        public event Action<OpenExternalLinkEventArgs> OpenExternalLinkElevated;
        public event Action<PerformAppLoginEventArgs> PerformAppLoginElevated;

        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {
            try
            {
                if (hybridWebViewRenderer.TryGetTarget(out var renderer))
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
            TypeAheadElevated?.Invoke(new TypeAheadElevatedEventArgs { SearchTerm = searchTerm });
        }

        [JavascriptInterface]
        [Export("forceCartCountUpdate")]
        public void OnForceCartCountUpdate()
        {
            ForceCartCountUpdate?.Invoke();
        }

        [JavascriptInterface]
        [Export("openExternalLink")]
        public void OnOpenExternalLink(string url)
        {
            OpenExternalLinkElevated?.Invoke(new OpenExternalLinkEventArgs { Url = url });
        }

        [JavascriptInterface]
        [Export("performAppLogin")]
        public void OnPerformAppLogin(string authValue, string redirectUrl, string cookies)
        {
            PerformAppLoginElevated?.Invoke(new PerformAppLoginEventArgs { AuthValue = authValue, RedirectUrl = redirectUrl, Cookies = cookies });
        }
    }
}
