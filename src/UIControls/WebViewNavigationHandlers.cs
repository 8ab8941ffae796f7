/*
 * Delegates for web view navigation events with cookie event args, and the kinds of navigation.
 */
namespace SelsaFen.UIControls
{
    public delegate void WebViewNavigatedHandler(object sender, CookieNavigatedEventArgs args);

    public delegate void WebViewNavigatingHandler(object sender, CookieNavigationEventArgs args);

    public enum CookieNavigationMode
    {
        Back,
        Forward,
        NewPage,
        Refresh
    }
}
