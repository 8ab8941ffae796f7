/*
 * Implements the browser service that shared code resolves through DependencyService. Each call
 * goes to HybridWebViewRenderer's static members, so all calls act on the one web view that
 * renderer holds. Reading the current URL or opening a custom tab catches any exception and
 * reports it to Rollbar.
 */
using System;
using SelsaFen.Droid.UIControls;
using SelsaFen.Helpers;
using SelsaFen.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(SelsaFen.Droid.Services.WebBrowserService))]
namespace SelsaFen.Droid.Services
{
    public class WebBrowserService : IWebBrowserService
    {
        public void StopLoading()
        {
            HybridWebViewRenderer.StopLoading();
        }

        // A URL in the app's own scheme (what GetDeepLinkUrl makes) opens the matching page of the site.
        public void SetUrl(string url)
        {
            // The prefix test ignores case. Any other URL goes to the web view as given, and a
            // null url throws here.
            if (url.StartsWith(Constants.DeepLinkScheme, StringComparison.OrdinalIgnoreCase))
                url = App.BaseUrl + url.Substring(Constants.DeepLinkScheme.Length);
            HybridWebViewRenderer.NavigateToUrl(url);
        }

        public void Reload()
        {
            HybridWebViewRenderer.Reload();
        }

        public Uri GetCurrentUrl()
        {
            try
            {
                // Throws, and so returns null after the report, when no web view instance exists
                // yet or its Url is null or not an absolute URI.
                return new Uri(HybridWebViewRenderer.MyWebViewInstance.Url);
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
                return null;
            }
        }

        public void OpenCustomTab(string url)
        {
            try
            {
                // Uses the custom-tabs intent and activity instance kept statically on
                // MainActivity. On failure the URL is not opened.
                MainActivity.CustomTabsIntent.LaunchUrl(MainActivity.Instance, Android.Net.Uri.Parse(url));
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }
        }
    }
}
