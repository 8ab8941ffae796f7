/*
 * Passes the Android web view's page-start and page-finish callbacks to shared code as OnPageInit
 * and OnPageCompleted events, each carrying the page URL as a Uri. Any exception in a callback,
 * including one from an event handler, is reported to Rollbar and not rethrown.
 */
using System;
using Android.Graphics;
using Android.Webkit;
using SelsaFen.Helpers;
using SelsaFen.Interfaces;
using SelsaFen.UIControls;
using Xamarin.Forms;
using WebView = Android.Webkit.WebView;

namespace SelsaFen.Droid.UIControls
{
    public class MyWebViewClient : WebViewClient
    {
        public event EventHandler<OnPageInitEventArgs> OnPageInit;
        public event EventHandler<OnPageCompletedEventArgs> OnPageCompleted;

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            try
            {
                base.OnPageStarted(view, url, favicon);
                // A url that is not an absolute URI makes new Uri throw, so the event is skipped
                // and the error is reported.
                OnPageInit?.Invoke(this, new OnPageInitEventArgs { Url = new Uri(url) });
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }
        }

        public override void OnPageFinished(WebView view, string url)
        {
            try
            {
                base.OnPageFinished(view, url);
                // Cookies are synced before the event is raised, so handlers see them in the API
                // store. If the sync throws, OnPageCompleted is not raised for this page.
                DependencyService.Get<ICookieCollectionService>().SyncCookiesFromNativeToApi();
                OnPageCompleted?.Invoke(this, new OnPageCompletedEventArgs { Url = new Uri(url) });
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }
        }
    }
}
